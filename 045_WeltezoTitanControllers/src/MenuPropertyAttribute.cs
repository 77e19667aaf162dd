/*
 * Adapts a menu property into a wheel attribute. When the property is set, Fill asks the subclass
 * for a matching AttributeFunction, takes the display group and index from the property, and
 * subscribes to the function's ValueChanged. Subclasses handle that event by copying the
 * function's value back into the property and then raising this object's own ValueChanged. Name,
 * AttributeId and captions are read through the current function, and Dispose detaches it.
 */
using System;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;


namespace Weltezo.Titan.Controllers
{
    public abstract class MenuPropertyAttribute<T> : IMenuPropertyAttribute
    {
        #region Constructor and Destructor

        public MenuPropertyAttribute(MenuProperty<T> property)
        {

            PropertyInfo = property;
        }


        #endregion Constructor and Destructor


        #region PropertyInfo

        private MenuProperty<T> info;

        public MenuProperty<T> PropertyInfo
        {
            get { return info; }
            // Fill runs only when a different property is assigned; a null property passed to the
            // constructor leaves the field null, so Fill is never run from here.
            private set
            {
                if (info != value) {
                    info = value;
                    Fill();
                }
            }
        }

        #endregion PropertyInfo

        #region Fill

        /// <summary>
        /// Can be called again from outside; each call builds a new function, and the
        /// SelectedFunction setter unhooks the previous one before hooking the new one, so only one
        /// function feeds this attribute.
        /// </summary>
        public void Fill()
        {
            if (PropertyInfo != null) {
                SelectedFunction = CreateRelatedAttributeFunction();

                AttributeBankNames bankName;
                // A non-empty WheelDisplayGroup takes precedence; otherwise DisplayGroup must
                // parse as an AttributeBankNames member name, and if it does not, Group keeps its
                // previous value.
                if (string.IsNullOrEmpty(PropertyInfo.WheelDisplayGroup)) {
                    if (Enum.TryParse(PropertyInfo.DisplayGroup, out bankName)) {
                        Group = bankName;
                    }
                }
                else {
                    Group = AttributeGroup.WheelDisplayGroupToGroup(PropertyInfo.WheelDisplayGroup);
                }

                int index;
                // The property's DisplayIndex goes through its text form, so this DisplayIndex is
                // only updated when that text parses as an int.
                if (int.TryParse(PropertyInfo.DisplayIndex.ToString(), out index)) {
                    DisplayIndex = index;
                }
            
            }
        }

        protected abstract AttributeFunction CreateRelatedAttributeFunction();

        #endregion Fill

        #region DisplayName

        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        #endregion DisplayName

        #region SelectedFunction

        private AttributeFunction menuPropertyAsFunction;

        public AttributeFunction SelectedFunction
        {
            get { return menuPropertyAsFunction; }
            // Private so only Fill and Dispose switch functions; unsubscribing first keeps a
            // discarded function from still updating the property.
            private set
            {
                if (menuPropertyAsFunction != value) {
                    if (menuPropertyAsFunction != null) {
                        menuPropertyAsFunction.ValueChanged -= menuProperty_valueChanged;
                    }

                    menuPropertyAsFunction = value;

                    if (menuPropertyAsFunction != null) {
                        menuPropertyAsFunction.ValueChanged += menuProperty_valueChanged;
                    }
                }
            }
        }

        #endregion SelectedFunction

        #region Changed events

        public event EventHandler ValueChanged;

        protected virtual void RaiseValueChanged()
        {
            if (ValueChanged != null) {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        protected abstract void menuProperty_valueChanged(object sender, EventArgs e);

        #endregion Changed events

        #region IAttribute properties

        public string AttributeId
        {
            get { return SelectedFunction == null ? string.Empty : SelectedFunction.AttributeId; }
        }

        public virtual string Name
        {
            get { return SelectedFunction == null ? string.Empty : SelectedFunction.Name; }
        }

        #endregion IAttribute properties


        #region Group

        private AttributeBankNames group;

        public AttributeBankNames Group
        {
            get { return group; }
            set { group = value; }
        }
        #endregion Group

        #region DisplayIndex

        private int displayIndex;

        public int DisplayIndex
        {
            get { return displayIndex; }
            set { displayIndex = value; }
        }
        #endregion DisplayIndex

        #region Captions

        /// <summary>
        /// Needs SelectedFunction to be set, which happens only after Fill ran with a non-null
        /// property.
        /// </summary>
        public string GetCaption(bool wide)
        {
            return SelectedFunction.GetCaption(wide);
        }

        #endregion Captions





        public abstract bool HasNegativeRange { get; }



        #region IDisposable Members

        public void Dispose()
        {
            SelectedFunction = null;
        }

        #endregion

    }





}
