using System;
using System.Linq;
using System.Reflection;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Model;
using Weltezo.Titan.Services;

using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Menu implementation of IMenuProperty
    /// Provides implementations for attributes and string caption of menu objects
    /// </summary>
    public abstract class MenuPropertyAttribute<T> : IMenuPropertyAttribute, IAttribute, IDisposable
    {
        private MenuProperty<T> info;
        private string displayName;
        private AttributeFunction menuPropertyAsFunction;

        public event EventHandler ValueChanged;

        public abstract bool HasNegativeRange
        {
            get;
        }

        /// <summary>
        /// The setter calls Fill, which calls the abstract CreateRelatedAttributeFunction before
        /// the derived constructor body runs. Overrides must not rely on fields set in a derived
        /// constructor.
        /// </summary>
        public MenuPropertyAttribute(MenuProperty<T> property)
        {
            PropertyInfo = property;
        }

        /// <summary>
        /// Reference to the menu object's property
        /// </summary>
        public MenuProperty<T> PropertyInfo
        {
            get
            {
                return info;
            }
            private set
            {
                // Fill runs only when the reference changes. A null property leaves
                // SelectedFunction, Group and DisplayIndex at their defaults.
                if (info != value)
                {
                    info = value;

                    Fill();
                }
            }
        }
        /// <summary>
        /// The display name for this attribute
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }
        /// <summary>
        /// Gets the string representation of the attribute
        /// </summary>
        /// <param name="wide">True for more verbouse text</param>
        /// <returns></returns>
        public string GetCaption(bool wide)
        {
            // Requires a SelectedFunction, which exists only after Fill has run with a non-null
            // PropertyInfo.
            return SelectedFunction.GetCaption(wide);
        }
        /// <summary>
        /// Update the attribute from the property info
        /// </summary>
        public void Fill()
        {
            if (PropertyInfo != null)
            {
                SelectedFunction = CreateRelatedAttributeFunction();

                // An unrecognised display group puts the attribute in the FX bank.
                Group = AttributeGroup.WheelDisplayGroupToGroup(PropertyInfo.WheelDisplayGroup);

                int index;

                // Converting through text accepts any DisplayIndex whose string is an integer. A
                // value that does not parse leaves the previous index, which starts at 0.
                if (int.TryParse(PropertyInfo.DisplayIndex.ToString(), out index))
                {
                    DisplayIndex = index;
                }
            }
        }
        /// <summary>
        /// Implementation specific factory event for creating the underlying attribute type
        /// </summary>
        /// <returns></returns>
        protected abstract AttributeFunction CreateRelatedAttributeFunction();
        /// <summary>
        /// The active AttributeFunction object instance
        /// </summary>
        public AttributeFunction SelectedFunction
        {
            get
            {
                return menuPropertyAsFunction;
            }
            private set
            {
                // The old function is unsubscribed before the swap, so a replaced function no
                // longer writes back into the menu property.
                if (menuPropertyAsFunction != value)
                {
                    if (menuPropertyAsFunction != null)
                    {
                        menuPropertyAsFunction.ValueChanged -= menuProperty_valueChanged;
                    }

                    menuPropertyAsFunction = value;

                    if (menuPropertyAsFunction != null)
                    {
                        menuPropertyAsFunction.ValueChanged += menuProperty_valueChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Update the underlying property when the assigned attribute changes its value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected abstract void menuProperty_valueChanged(object sender, EventArgs e);
        /// <summary>
        /// Raise value changed event if value changed event is not null
        /// </summary>
        protected virtual void RaiseValueChanged()
        {
            // Raised only by the derived write-back handlers, after the property has been updated.
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        public string AttributeId
        {
            get
            {
                // Empty when there is no function, so lookups by id never see null from this
                // class.
                if (SelectedFunction == null)
                {
                    return string.Empty;
                }
                else
                {
                    return SelectedFunction.AttributeId;
                }
            }
        }

        public virtual string Name
        {
            get
            {
                if (SelectedFunction == null)
                {
                    return string.Empty;
                }
                else
                {
                    return SelectedFunction.Name;
                }
            }
        }

        public AttributeBankNames Group
        {
            get
            {
                return group;
            }
            set
            {
                group = value;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return displayIndex;
            }
            set
            {
                displayIndex = value;
            }
        }

        /// <summary>
        /// This only detaches the function's handler. PropertyInfo and any ValueChanged subscribers
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            SelectedFunction = null;
        }
        private AttributeBankNames group;
        private int displayIndex;

    }
}
