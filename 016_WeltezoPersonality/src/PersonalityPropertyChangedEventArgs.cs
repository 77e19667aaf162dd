using System.ComponentModel;

namespace Weltezo.Personality
{
    /// <summary>
    /// Describes property changes which occur on the personality
    /// </summary>
    public class PersonalityPropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        /// <summary>
        /// The value of the property before the change
        /// </summary>
        public virtual T OldValue
        {
            // The setter is private, so a value is fixed once the args are built.
            get;
            private set;
        }
        /// <summary>
        /// The value of the property after the change
        /// </summary>
        public virtual T NewValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Both values are stored as given, so a handler can compare the old value with the new
        /// one.
        /// </summary>
        public PersonalityPropertyChangedEventArgs( string propertyName, T oldValue, T newValue ) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
