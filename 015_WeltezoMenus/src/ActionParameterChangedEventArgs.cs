using System;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    /// <summary>
    /// Raised through <see cref="ActionParameter.ValueChanged"/>: the parameter, its old and new value, and who changed it.
    /// </summary>
    public class ActionParameterChangedEventArgs : EventArgs
    {
        public ActionParameterChangedEventArgs(ActionParameter parameter, object oldValue, MenuPropertyAuthorCredentials author)
        {
            Parameter = parameter;
            OldValue = oldValue;
            Author = author;
            // The new value is taken when the event is raised, so later changes do not alter it.
            NewValue = parameter == null ? null : parameter.Value;
        }

        public ActionParameter Parameter { get; private set; }

        public string PropertyId
        {
            get { return Parameter == null ? null : Parameter.Id; }
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }

        public MenuPropertyAuthorCredentials Author { get; private set; }
    }

    /// <summary>
    /// The change of a <see cref="MenuProperty{TValue}"/>: the old and new values as <typeparamref name="T"/>
    /// (its default where a value is not one).
    /// </summary>
    public class ActionParameterChangedEventArgs<T> : ActionParameterChangedEventArgs
    {
        public ActionParameterChangedEventArgs(ActionParameter parameter, object oldValue, MenuPropertyAuthorCredentials author)
            : base(parameter, oldValue, author)
        { }

        public new T OldValue
        {
            get { return base.OldValue is T value ? value : default(T); }
        }

        public new T NewValue
        {
            get { return base.NewValue is T value ? value : default(T); }
        }
    }
}
