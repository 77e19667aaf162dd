namespace Weltezo.Screens.Layout
{
    using System;

    /// <summary>
    /// Layout Control Attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class LayoutControlAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Weltezo.Screens.Layout.LayoutControlAttribute"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        public LayoutControlAttribute(string name)
        {
            // The name is stored exactly as given; null or empty is not rejected here, and only a
            // derived attribute can change it later.
            this.Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; protected set; }
    }
}
