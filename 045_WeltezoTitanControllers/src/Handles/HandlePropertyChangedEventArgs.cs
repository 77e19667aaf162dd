/*
 * Carries a handle property change with the new string value and the author of the change. The
 * two-argument constructor records NewHandle as the author.
 */
using System.ComponentModel;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Handles
{
	public class HandlePropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public HandlePropertyChangedEventArgs(string propertyName, string value)
            : base(propertyName)
        {
            Value = value;            
            Author = MenuPropertyAuthorTypes.NewHandle;
        }

        public HandlePropertyChangedEventArgs(string propertyName, string value, MenuPropertyAuthorTypes author)
            : base(propertyName)
        {
            Author = author;
            Value = value;
        }

        public string Value { get; set; }

        /// <summary>
        /// Only the constructors can set the author.
        /// </summary>
        public MenuPropertyAuthorTypes Author { get; private set; }
    }
}
