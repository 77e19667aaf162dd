namespace Weltezo.Titan.Controllers
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;

    /// <summary>
    /// An abstract class for a 'function' which is of Attribute nature
    /// </summary>
    public abstract class AttributeFunction
    {
        /// <summary>
        /// The display format as at attribute definition level if there is one
        /// </summary>
        private string displayFormat = string.Empty;
        private string attributeId;
        private string name;

        /// <summary>
        /// Gets the caption from the function.
        /// </summary>
        /// <param name="wide">Should this be a wide (ie on a button fascia) or narrow (ie status screens / plots)</param>
        /// <returns>The caption</returns>
        public abstract string GetCaption(bool wide);

        #region General Properties

        /// <summary>
        /// Gets or sets the type of the attribute.
        /// </summary>
        /// <value>
        /// The type of the attribute.
        /// </value>
        public string AttributeId
        {
            get => attributeId;

            set => attributeId = value;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public virtual string Name
        {
            get => name;

            // A null name is stored as empty, so Name never returns null after a set.
            set => name = value == null ? string.Empty : value;
        }

        /// <summary>
        /// Gets the value as a string (for things like touch screen editors)
        /// </summary>
        /// <value>
        /// The value as string.
        /// </value>
        public virtual string ValueAsString => GetCaption(false);

        /// <summary>
        /// Gets a value indicating whether this instance is of a range type.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has a range; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasRange
        {
            get
            {
                // By default an attribute function is a range. Subclasses override this to report
                // otherwise.
                return true;
            }

            set
            {
                // Only subclasses that back HasRange with a field, such as FixtureFunction, accept
                // a set. Everywhere else a set throws.
                throw new NotSupportedException("Override as an attribute function always has range");
            }
        }

        #endregion

        #region Events / Raisers

        /// <summary>
        /// Occurs when value has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Raises the value changed event.
        /// </summary>
        protected void RaiseValueChanged()
        {
            // CHeck if anyone's actually subscribed.
            if (ValueChanged != null)
            {
                // Handlers run on the thread that changed the value.
                ValueChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Gets the display format.
        /// </summary>
        /// <value>
        /// The display format.
        /// </value>
        public virtual string DisplayFormat
        {
            get
            {
                return displayFormat;
            }

            set
            {
                displayFormat = value;
            }
        }

        /// <summary>
        /// Reports what function type this is
        /// </summary>
        /// <returns>Answers an enumeration representing the type</returns>
        public virtual FixtureFunctionTypes GetFunctionType()
        {
            // Subclasses refine this. FixtureFunction reports Percentage, Value or Fixed depending
            // on its range.
            return FixtureFunctionTypes.Value;
        }
    }
}
