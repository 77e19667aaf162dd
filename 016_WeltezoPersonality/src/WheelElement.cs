using System;
using System.Xml.XPath;
using System.ComponentModel;
using Weltezo.Personality.FixtureResources;
using Weltezo.Personality.Converters;

namespace Weltezo.Personality
{
    [Serializable]
    public abstract class WheelElement : FixtureElement
    {
        /// <summary>
        /// New elements start on no wheel, in the Intensity bank, on page 1.
        /// </summary>
        protected string wheel = "";
        protected string bank = "Intensity";
        protected int page = 1;

        public WheelElement(FixtureElement parent) : base(parent) { }

        #region Properties

        /// <summary>
        /// The number of the wheel that this object resides in
        /// </summary>
        [Category("Control")]
        [TypeConverter(typeof(WheelConverter))]
        public virtual string Wheel
        {
            // Wheel and Bank raise a change on every set, even when the value is the same.
            get
            {
                return this.wheel;
            }
            set
            {
                this.wheel = value;
                this.RaisePropertyChanged("Wheel");
            }
        }
        /// <summary>
        /// The bank on the associated wheel that this objects resides in
        /// </summary>
        [Category("Control")]
        [TypeConverter(typeof(BankConverter))]
        public virtual string Bank
        {
            get
            {
                return this.bank;
            }
            set
            {
                this.bank = value;
                this.RaisePropertyChanged("Bank");
            }
        }
        /// <summary>
        /// The page on the bank on the associated wheel that this object resides on
        /// </summary>
        [Category("Control")]
        [TypeConverter(typeof(PageConverter))]
        public virtual int Page
        {
            get
            {
                return this.page;
            }
            set
            {
                // Pages are one-based; a value of zero or below is ignored silently, with no
                // notification.
                if (value > 0)
                {
                    this.page = value;
                    this.RaisePropertyChanged("Page");
                }
            }
        }
        #endregion
    }
}
