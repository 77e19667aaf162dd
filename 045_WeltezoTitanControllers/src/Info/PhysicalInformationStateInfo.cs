/*
 * Wraps one PhysicalInfo for the info controller and exposes its visible double and bool menu
 * properties for editing. The Info setter moves the PropertyChanged handler from the old object to
 * the new one, and only a Legend change raises OnUpdated.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Info
{
    public class PhysicalInformationStateInfo : StateInfo
    {
        private PhysicalInfo info;

        public PhysicalInfo Info
        {
            get { return this.info; }
            set
            {
                // Setting the same object again does nothing, so the handler is never attached
                // twice to one object.
                if (!object.ReferenceEquals(this.info, value))
                {
                    if (this.info != null)
                    {
                        // Detaching first means a replaced object's Legend changes no longer
                        // update this item.
                        this.info.PropertyChanged -= this.info_PropertyChanged;
                    }
                    this.info = value;
                    if (this.info != null)
                    {
                        this.info.PropertyChanged += this.info_PropertyChanged;
                    }
                }
            }
        }

        void info_PropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Other property changes raise nothing here; only Legend raises OnUpdated.
            if (e.PropertyId == "Legend")
            {
                OnUpdated();
            }
        }

        public int PhysicalId
        {
            // Returns 0 while no info is attached, and GetPhysicalInfo in the controller returns
            // null for ids of 0 or less.
            get { return (info == null ? 0 : info.Id); }
        }

        public IEnumerable<object> GetEditableProperties()
        {
            var properties = new List<object>();

            if (this.Info != null)
            {
                foreach (var propertyValue in this.info.GetProperties())
                {
                    // Each property is tried as a double property and then as a bool property;
                    // other types and Hidden properties are skipped, and a null Info gives an
                    // empty list.
                    var doubleProperty = propertyValue as MenuProperty<double>;
                    if (doubleProperty != null && doubleProperty.Visible != VisibilityMode.Hidden)
                    {
                        properties.Add(doubleProperty);
                        continue;
                    }

                    var boolProperty = propertyValue as MenuProperty<bool>;
                    if (boolProperty != null && boolProperty.Visible != VisibilityMode.Hidden)
                    {
                        properties.Add(boolProperty);
                        continue;
                    }
                }
            }

            return properties;
        }

        public bool TryGetProperty(string attributeId, out ActionParameter property)
        {
            // The result and out value come straight from Info.TryGetProperty, so Info must be set
            // before calling.
            if (!this.Info.TryGetProperty(attributeId, out property))
                return false;
            return true;
        }
    }
}
