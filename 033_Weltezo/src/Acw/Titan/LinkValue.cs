/*
 * Holds a link offset, made of a value type, an amount and a disabled flag, and raises
 * ValueChanged whenever one of these properties actually changes. Constructors write the fields
 * directly, so construction raises no event. Later edits go through the setters, which compare
 * before assigning. Equals and GetHashCode are both built on the same three fields.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class LinkValue : IExtensibleDataObject
    {
        #region Constructors

        /// <summary>
        /// Defaults to an enabled, zero-second offset.
        /// </summary>
        public LinkValue()
            : this(AcwLinkOffsetType.Seconds, 0.0f)
        {

        }

        public LinkValue(AcwLinkOffsetType valueType, float offset)
        {
            this.valueType = valueType;
            this.offset = offset;
        }

        public LinkValue(bool disabled)
            : this(AcwLinkOffsetType.Seconds, 0.0f)
        {
            this.disabled = disabled;
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Protected fields let subclasses that override the virtual properties reach the stored
        /// values directly; writing a field raises no event.
        /// </summary>
        protected AcwLinkOffsetType valueType;

        [DataMember]
        public virtual AcwLinkOffsetType ValueType
        {
            get { return this.valueType; }
            set
            {
                // Assigning the same value again does nothing and raises no event.
                if (this.valueType != value)
                {
                    this.valueType = value;
                    this.OnChanged();
                }
            }
        }

        protected float offset;

        [DataMember]
        public virtual float Offset
        {
            get { return this.offset; }
            set
            {
                if (this.offset != value)
                {
                    this.offset = value;
                    this.OnChanged();
                }
            }
        }


        private bool disabled;

        [DataMember]
        public virtual bool Disabled
        {
            get { return this.disabled; }
            set
            {
                if (this.disabled != value)
                {
                    this.disabled = value;
                    this.OnChanged();
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler ValueChanged;
        /// <summary>
        /// Virtual so subclasses can add their own change handling; nothing happens when no handler
        /// is attached.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Object methods
        /// <summary>
        /// Arguments that are not LinkValue fall back to object reference equality, which is false
        /// for them, null included.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LinkValue)
            {
                var lv = (LinkValue)obj;
                return lv.Disabled == this.Disabled && lv.ValueType == this.ValueType && lv.Offset == this.offset;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Mixes Disabled into bit 0, ValueType shifted left by 1, and hundredths of Offset shifted
        /// left by 4. Example: Disabled true, a ValueType whose integer is 1, and Offset 0.5 give 1
        /// ^ 2 ^ (50 &lt;&lt; 4) = 1 ^ 2 ^ 800 = 803. Offsets that differ by less than 0.01 can
        /// share a hash, which is allowed because equal values always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Disabled ? 1 :0) ^ ((int)ValueType) << 1 ^ (((int)(offset * 100)) << 4);
        }
        #endregion

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
