/*
 * Containers that pair MenuProperty objects with a callback that writes their values back to the
 * underlying data as an Id-to-value dictionary. ElementPropertyContainer treats the first property
 * as its single Property, writes single values through it, and builds a MenuPropertyWheelHelper
 * from that property whenever WriteBackAction is set, so Property must be assigned before
 * WriteBackAction for the helper to act on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    public class ElementMultiPropertyContainer
    {
        public List<MenuProperty> Properties { get; protected set; }

        private Action<Dictionary<string, object>> writeBackAction;
        /// <summary>
        /// gets or sets WriteBackAction, the method called back to write the property back to the underlying data structure
        /// </summary>
        public virtual Action<Dictionary<string, object>> WriteBackAction
        {
            get { return writeBackAction; }
            set 
            {
                if (writeBackAction != value)
                { 
                    writeBackAction = value; 
                }
            }
        }

        internal void ResetValue()
        {
            foreach (MenuProperty property in this.Properties)
            {
                property.Reset();
            }
            if (this.WriteBackAction != null)
            {
                // Every property is reset first, then all defaults go out in one dictionary;
                // properties with duplicate Ids make ToDictionary throw before the callback runs.
                this.WriteBackAction(this.Properties
                    .ToDictionary(p => p.Id, p => p.DefaultValue));
            }
        }
    }

    public class ElementPropertyContainer : ElementMultiPropertyContainer
    {
        public MenuProperty Property
        {
            get
            {
                if (Properties != null) return Properties.FirstOrDefault();
                return null;
            }
            set 
            {
                // The first assignment creates the list and later ones replace index 0, so the
                // getter returns the value just set.
                if (Properties == null)
                {
                    Properties = new List<MenuProperty> { value };
                }
                else
                {
                    Properties[0] = value;
                }
            }
        }

        public string Id
        {
            get
            {
                return Property.Id;
            }
        }

        internal void WriteBack(object value)
        {                
            // The property is updated first with Owner credentials, then the callback gets a
            // one-entry dictionary keyed by its Id; without a WriteBackAction only the in-memory
            // property changes.
            Property.SetValue(value, MenuPropertyAuthorCredentials.Owner, false);
            if (WriteBackAction != null)
            {
                var writeBackData = new Dictionary<string, object>()
                {
                    {Property.Id, value}
                };
                WriteBackAction(writeBackData);
            }
        }

        internal MenuPropertyWheelHelper WheelHelper { get; set; }

        public override Action<Dictionary<string, object>> WriteBackAction 
        {
            get
            {
                return base.WriteBackAction;
            }
    	        
            set
            {
                base.WriteBackAction = value;
                // Every assignment, even of the same action, builds a fresh helper around the
                // current Property.
                WheelHelper = new MenuPropertyWheelHelper(Property, value);
            }
        }

        internal void IncrementValue(double amount, bool shiftEnabled)
        {
            // Wheel input is ignored until WriteBackAction has been set, because only that creates
            // the helper.
            if (WheelHelper != null)
            {
                WheelHelper.IncrementValue(amount, shiftEnabled);
            }
        }

        internal void StepValue(double delta, bool shiftEnabled)
        {
            if (WheelHelper != null)
            {
                WheelHelper.StepValue(delta, shiftEnabled);
            }
        }
    }
}
