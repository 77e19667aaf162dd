/*
 * Mirrors one AcwTitanNetDeviceInformation record into bindable properties. Assigning a different
 * Info object runs OnInfoUpdated, which copies the record's fields across. Each property setter
 * raises PropertyChanged only when its value actually changes, so a refresh that alters one field
 * notifies just that binding. Some values are derived on the way: the id colour is scaled to
 * bytes, contact and clock-sync times become text relative to one clock reading, and the
 * round-trip time is text only while the device responds. The adaptor view models are synced to
 * Info.Adaptors. Selected and ErrorHighlight are never set from Info.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.Controls.Dmx;

namespace Weltezo.Screens.Touch.Controls
{
    public class TitanNetDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// The record the properties are copied from; while it is null, the properties keep their
        /// last values.
        /// </summary>
        private AcwTitanNetDeviceInformation nodeInfo;
        private string legend;
        private Color idColour;
        private string deviceId;
        private int consoleType;
        private string computerName;
        /// <summary>
        /// Starts as empty rather than null, and a null hardware identifier is also shown as empty.
        /// </summary>
        private string hardwareType = String.Empty;
        private bool selected;
        /// <summary>
        /// Backs SeenThisSession, which is filled from Info.IsContactableThisSession.
        /// </summary>
        private bool contactableThisSession;
        private bool networkVisible;
        private bool contactable;
        private string lastContact;
        private string lastClockSync;
        private string pingStatus;
        private string roundTripTime;
        private string version;
        private bool isMatchingVersion;
        private string ownerName;
        private bool ownerError;
        private string endpointAddress;
        /// <summary>
        /// Created once here; OnInfoUpdated syncs it in place against Info.Adaptors, and OnDispose
        /// disposes and empties it.
        /// </summary>
        ObservableCollection<NetworkAdaptorViewModel> adpators = new ObservableCollection<NetworkAdaptorViewModel>();
        /// <summary>
        /// Starts as true so no clock-sync warning shows before the first Info arrives.
        /// </summary>
        private bool isLastClockSyncOk = true;
        private bool isHealthy;
        private bool errorHighlight;

        public AcwTitanNetDeviceInformation Info
        {
            get
            {
                return nodeInfo;
            }
            set
            {
                // Reassigning the same object does not rerun OnInfoUpdated, so the properties
                // refresh only when a different value is set.
                if (nodeInfo != value)
                {
                    nodeInfo = value;
                    OnInfoUpdated();
                }
            }
        }

        /// <summary>
        /// Virtual so a derived view model can copy more; every step runs only when Info is set.
        /// </summary>
        protected virtual void OnInfoUpdated()
        {
            if (Info != null)
            {
                Legend = Info.Legend;

                // Colour channels are treated as fractions, scaled by 255 and rounded by
                // Convert.ToByte: 0.5 gives 127.5, which rounds to 128, and a product above 255.5
                // or below -0.5 throws OverflowException. A null colour keeps the previous
                // IdColour.
                if (Info.IdColour != null)
                {
                    IdColour = Color.FromArgb(Convert.ToByte(255 * Info.IdColour.A), Convert.ToByte(255 * Info.IdColour.R), Convert.ToByte(255 * Info.IdColour.G), Convert.ToByte(255 * Info.IdColour.B));
                }

                DeviceId = Info.Id;

                ConsoleType = Info.ConsoleType;
                ComputerName = Info.ComputerName;
                HardwareType = (Info.HardwareIdentifier == null) ? String.Empty : Info.HardwareIdentifier;
                SeenThisSession = Info.IsContactableThisSession;
                IsNetworkVisible = Info.IsNetworkVisible;
                // Contactable state goes through an overridable step, so a subclass can work it
                // out differently.
                FillIsContactable();
                FillContactTimes();
                // Shows the name of the ping status enum value as text.
                PingStatus = Info.PingStatus.ToString();
                if (Info.PingStatus == AcwTitanNetDeviceInformation.NodePingStatus.Responding)
                {
                    // TotalMilliseconds is a double, so a 12.5 ms round trip shows as "12.5 ms";
                    // any other status clears the text.
                    RoundTripTime = String.Format("{0} ms", Info.PingRoundTripTime.TotalMilliseconds);
                }
                else
                {
                    RoundTripTime = String.Empty;
                }
                // A missing version shows as an empty string rather than null.
                if (Info.SoftwareVersion != null)
                {
                    SoftwareVersion = Info.SoftwareVersion.ToString();
                }
                else
                {
                    SoftwareVersion = String.Empty;
                }
                IsMatchingSoftwareVersion = Info.IsMatchingSoftwareVersion;
                EndpointAddress = Info.EndPointAddress;
                IsHealthy = Info.IsHealthy;

                // Sync adaptors list to acw model
                Adaptors.SyncModels(
                    Info.Adaptors,
                    (info, model) => model.Info = info );

                OwnerName = Info.OwnerName;
                OwnerError = Info.OwnerError;
            }
        }

        /// <summary>
        /// Copies only IsContactable; the null check lets it be called on its own.
        /// </summary>
        protected virtual void FillIsContactable()
        {
            if (Info != null)
            {
                IsContactable = Info.IsContactable;
            }
        }

        public string Legend
        {
            get
            {
                return legend;
            }

            set
            {
                // Every setter in this class follows this pattern: compare, store, then raise
                // PropertyChanged with the property's name as a string, which must match the
                // property name for bindings to update.
                if (legend != value)
                {
                    legend = value;
                    OnPropertyChanged("Legend");
                }
            }
        }

        public Color IdColour
        {
            get
            {
                return idColour;
            }

            set
            {
                if (idColour != value)
                {
                    idColour = value;
                    OnPropertyChanged("IdColour");
                }
            }
        }

        public string DeviceId
        {
            get
            {
                return deviceId;
            }

            set
            {
                if (deviceId != value)
                {
                    deviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }

        public int ConsoleType
        {
            get
            {
                return consoleType;
            }

            set
            {
                if (consoleType != value)
                {
                    consoleType = value;
                    OnPropertyChanged("ConsoleType");
                }
            }
        }

        public string ComputerName
        {
            get
            {
                return computerName;
            }

            set
            {
                if (computerName != value)
                {
                    computerName = value;
                    OnPropertyChanged("ComputerName");
                }
            }
        }

        /// <summary>
        /// Not touched by OnInfoUpdated; only outside code sets it.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }

            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        public string HardwareType
        {
            get
            {
                return hardwareType;
            }
            set
            {
                if (hardwareType != value)
                {
                    hardwareType = value;
                    OnPropertyChanged("HardwareType");
                }
            }
        }

        public ObservableCollection<NetworkAdaptorViewModel> Adaptors
        {
            get
            {
                return adpators;
            }
            // Replacing the collection notifies bindings, and later syncs and disposal work on the
            // new one.
            set
            {
                if (adpators != value)
                {
                    adpators = value;
                    OnPropertyChanged("Adaptors");
                }
            }
        }

        /// <summary>
        /// Disposes each adaptor view model and empties the list before the base class disposes.
        /// </summary>
        protected override void OnDispose()
        {
            Adaptors.DisposeAndClear();
            base.OnDispose();
        }

        /// <summary>
        /// Exposes the contactableThisSession field under this name; it is filled from
        /// Info.IsContactableThisSession.
        /// </summary>
        public bool SeenThisSession
        {
            get
            {
                return contactableThisSession;
            }
            set
            {
                if (contactableThisSession != value)
                {
                    contactableThisSession = value;
                    OnPropertyChanged("SeenThisSession");
                }
            }
        }

        public bool IsNetworkVisible
        {
            get
            {
                return networkVisible;
            }
            set
            {
                if (networkVisible != value)
                {
                    networkVisible = value;
                    OnPropertyChanged("IsNetworkVisible");
                }
            }
        }

        public bool IsContactable
        {
            get
            {
                return contactable;
            }
            set
            {
                if (contactable != value)
                {
                    contactable = value;
                    OnPropertyChanged("IsContactable");
                }
            }
        }

        /// <summary>
        /// Reads Info without a null check, so it relies on being called after the Info check in
        /// OnInfoUpdated. One clock reading serves all three values so they agree: a sync 90
        /// seconds ago gives 90 &lt; 120 and IsLastClockSyncOk is true, a sync 3 minutes ago gives
        /// false, and a sync time later than now gives a negative span and also true.
        /// </summary>
        void FillContactTimes()
        {
            var now = DateTime.Now;
            LastContactTime = TimeFunctions.GetNaturalLanguageModifiedTime(Info.LastContactTime, now, true);
            LastClockSync = TimeFunctions.GetNaturalLanguageModifiedTime(Info.LastSyncClockTime, now, true);
            // This warns if the times have not synchronised in the last 2 minutes
            IsLastClockSyncOk = (now - Info.LastSyncClockTime) < TimeSpan.FromSeconds(120);
        }

        public string LastContactTime
        {
            get
            {
                return lastContact;
            }

            set
            {
                if (lastContact != value)
                {
                    lastContact = value;
                    OnPropertyChanged("LastContactTime");
                }
            }
        }

        public string LastClockSync
        {
            get
            {
                return lastClockSync;
            }

            set
            {
                if (lastClockSync != value)
                {
                    lastClockSync = value;
                    OnPropertyChanged("LastClockSync");
                }
            }
        }

        /// <summary>
        /// Turns false once the last clock sync is 120 seconds old or more, as worked out in
        /// FillContactTimes.
        /// </summary>
        public bool IsLastClockSyncOk
        {
            get
            {
                return isLastClockSyncOk;
            }
            set
            {
                if (isLastClockSyncOk != value)
                {
                    isLastClockSyncOk = value;
                    OnPropertyChanged("IsLastClockSyncOk");
                }
            }
        }

        public string PingStatus
        {
            get
            {
                return pingStatus;
            }
            set
            {
                if (pingStatus != value)
                {
                    pingStatus = value;
                    OnPropertyChanged("PingStatus");
                }
            }
        }

        /// <summary>
        /// Holds "N ms" text while the device responds and an empty string otherwise.
        /// </summary>
        public string RoundTripTime
        {
            get
            {
                return roundTripTime;
            }
            set
            {
                if (roundTripTime != value)
                {
                    roundTripTime = value;
                    OnPropertyChanged("RoundTripTime");
                }
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return version;
            }

            set
            {
                if (version != value)
                {
                    version = value;
                    OnPropertyChanged("SoftwareVersion");
                }
            }
        }

        /// <summary>
        /// Copied as it is from Info; the version comparison it reflects is made by the record, not
        /// here.
        /// </summary>
        public bool IsMatchingSoftwareVersion
        {
            get
            {
                return isMatchingVersion;
            }
            set
            {
                if (isMatchingVersion != value)
                {
                    isMatchingVersion = value;
                    OnPropertyChanged("IsMatchingSoftwareVersion");
                }
            }
        }

        public string OwnerName
        {
            get
            {
                return ownerName;
            }

            set
            {
                if (ownerName != value)
                {
                    ownerName = value;
                    OnPropertyChanged("OwnerName");
                }
            }
        }

        /// <summary>
        /// Copied from Info.OwnerError together with OwnerName, after the adaptors are synced.
        /// </summary>
        public bool OwnerError
        {
            get
            {
                return ownerError;
            }

            set
            {
                if (ownerError != value)
                {
                    ownerError = value;
                    OnPropertyChanged("OwnerError");
                }
            }
        }

        public string EndpointAddress
        {
            get
            {
                return endpointAddress;
            }

            set
            {
                if (endpointAddress != value)
                {
                    endpointAddress = value;
                    OnPropertyChanged("EndpointAddress");
                }
            }
        }

        /// <summary>
        /// Copied from Info.IsHealthy on each update; no health rule is applied here.
        /// </summary>
        public bool IsHealthy
        {
            get
            {
                return isHealthy;
            }

            set
            {
                if (isHealthy != value)
                {
                    isHealthy = value;
                    OnPropertyChanged("IsHealthy");
                }
            }
        }

        /// <summary>
        /// Like Selected, it is never set from Info; only outside code sets it.
        /// </summary>
        public bool ErrorHighlight
        {
            get
            {
                return errorHighlight;
            }
            set
            {
                if (errorHighlight != value)
                {
                    errorHighlight = value;
                    OnPropertyChanged("ErrorHighlight");
                }
            }
        }
    }
}
