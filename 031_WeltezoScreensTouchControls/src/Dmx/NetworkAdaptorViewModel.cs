/*
 * Turns one adaptor's settings into display strings for IP address, subnet mask and MAC address,
 * plus name, description and a flag for whether the address state is usable. Assigning a different
 * settings object recomputes all of them through InfoChanged. Assigning null leaves the previous
 * values showing. Disposal clears Info, so the settings object is no longer held.
 */
using System.Net.NetworkInformation;

namespace Weltezo.Screens.Touch.Controls.Dmx
{
    using Weltezo.Acw.Titan;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.General.WpfControlLibrary;

    public class NetworkAdaptorViewModel : ViewModelBase
    {
        private AcwAdaptorSettings info;
        public AcwAdaptorSettings Info
        {
            get { return this.info; }
            set
            {
                // Reference comparison, so the same object assigned again is not re-read.
                if (this.info != value)
                {
                    this.info = value;
                    this.InfoChanged();
                }
            }
        }

        private void InfoChanged()
        {
            // With null settings nothing changes, and the last shown values stay.
            if (this.info != null)
            {
                // A missing IP address or subnet mask shows as an empty string.
                this.IpAddress = this.info.IpAddress == null ? string.Empty : this.info.IpAddress.ToString();
                this.SubnetMask = this.info.SubnetMask == null ? string.Empty : this.info.SubnetMask.ToString();
                // A MAC is shown only when it has exactly six bytes, and otherwise as empty text.
                // Each byte becomes two upper-case hex digits joined by colons: bytes 0x00 0x1A
                // 0x2B 0x3C 0x4D 0x5E give "00:1A:2B:3C:4D:5E".
                this.MacAddress = this.info.MacAddress == null || this.info.MacAddress.Length != 6 ? string.Empty :
                    //  This is the correct way to format the hexadecimal the eBootConsole is expecting to receive.
                    string.Format("{0,2:X2}:{1,2:X2}:{2,2:X2}:{3,2:X2}:{4,2:X2}:{5,2:X2}", this.info.MacAddress[0], this.info.MacAddress[1], this.info.MacAddress[2], this.info.MacAddress[3], this.info.MacAddress[4], this.info.MacAddress[5]);

                // The address counts as usable only in the Preferred duplicate-address state;
                // Tentative, Duplicate, Deprecated and Invalid all give false.
                this.IsIpAddressOk = this.info != null && this.info.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred;
                this.Name = info.Name;
                this.Description = info.Description;
            }
        }

        private string ipAddress;
        public string IpAddress
        {
            get { return this.ipAddress; }
            set
            {
                if (this.ipAddress != value)
                {
                    this.ipAddress = value;
                    this.OnPropertyChanged("IpAddress");
                }
            }
        }

        /// <summary>
        /// Starts true, so nothing is flagged before any settings arrive.
        /// </summary>
        private bool isIpAddressOk = true;
        public bool IsIpAddressOk
        {
            get { return this.isIpAddressOk; }
            set
            {
                if (this.isIpAddressOk != value)
                {
                    this.isIpAddressOk = value;
                    this.OnPropertyChanged("IsIpAddressOk");
                }
            }
        }

        private string subnetMask;
        public string SubnetMask
        {
            get { return this.subnetMask; }
            set
            {
                if (this.subnetMask != value)
                {
                    this.subnetMask = value;
                    this.OnPropertyChanged("SubnetMask");
                }
            }
        }

        private string macAddress;
        public string MacAddress
        {
            get { return this.macAddress; }
            set
            {
                if (this.macAddress != value)
                {
                    this.macAddress = value;
                    this.OnPropertyChanged("MacAddress");
                }
            }
        }

        private string name;
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        private string description;
        public string Description
        {
            get { return this.description; }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        protected override void OnDispose()
        {
            // Setting null releases the settings. InfoChanged does nothing for null, so the
            // display strings are left as they were.
            this.Info = null;
            base.OnDispose();
        }
    }
}
