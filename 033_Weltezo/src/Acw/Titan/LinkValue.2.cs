using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Implements a valid link scheme.
    /// </summary>
    [DataContract]
    public class LinkValue : IExtensibleDataObject
    {
        #region Events
        
        /// <summary>
        /// Occurs when value is changed
        /// </summary>
        public event EventHandler ValueChanged;

        #endregion

        #region Construction

        /// <summary>
        /// By default a link is in seconds, with offset 0, and enabled.
        /// </summary>
        public LinkValue() : this(AcwLinkOffsetType.Seconds, 0){}
        
        public LinkValue(AcwLinkOffsetType valueType, float offset)
        {
            this.valueType = valueType;
            this.offset = offset;
        }

        public LinkValue(bool disabled):this() {
            // The field is set directly, so this constructor never raises ValueChanged.
            this.disabled = disabled;            
        }
        #endregion

        #region Properties

        /// <summary>
        /// Backing store for the <see cref="ValueType"/>
        /// </summary>
        protected AcwLinkOffsetType valueType;

        /// <summary>
        /// Gets the Link Type
        /// </summary>
        [DataMember]
        public virtual AcwLinkOffsetType ValueType
        {
            get { return valueType; }
            set
            {
                // ValueChanged is raised only on a real change. Assigning the current value is
                // silent.
                if (valueType != value)
                {
                    valueType = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Backing store for the <see cref="Offset"/>
        /// </summary>
        protected float offset;
        private bool disabled;

        /// <summary>
        /// Gets or sets the value 
        /// </summary>
        [DataMember]
        public virtual float Offset
        {
            get { return offset; }
            set
            {
                // Floats are compared exactly here, so any difference at all counts as a change.
                if (offset != value)
                {
                    offset = value;
                    OnChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets if the link is disabled
        /// </summary>
        [DataMember]
        public virtual bool Disabled {
            get { return disabled; }
            set
            {
                if (disabled != value) {
                    disabled = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Raises the value changed event
        /// </summary>
        protected virtual void OnChanged()
        {
            // With no subscribers the event is null, hence the check.
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        public override bool Equals(object obj)
        {
            if (obj is LinkValue) {
                LinkValue other = (LinkValue)obj;
                Boolean isOn = !other.Disabled;
                // Equality covers the disabled state, type and offset. ExtensionData and event
                // handlers are ignored.
                return (isOn == (!Disabled)) && (other.ValueType == ValueType) && (other.Offset == offset);
            }
            return base.Equals(obj);
        }
        public override int GetHashCode() {
            int onoff = Disabled ? 1 : 0;
            // The disabled state sits in bit 0, the type is shifted left by 1, and the offset
            // times 100, truncated, is shifted left by 4. An enabled link of type 0 with offset
            // 1.5 hashes to 150 << 4 = 2400. All of these fields are mutable, so changing one
            // after the link is stored in a hashed collection loses it there.
            return onoff ^ ((int) ValueType << 1) ^ ((int) (offset*100) <<4);
        }
        #endregion

        public ExtensionDataObject ExtensionData { get; set; }

    }
}
