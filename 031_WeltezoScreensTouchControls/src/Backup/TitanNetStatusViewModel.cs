/*
 * Holds a backup server's sync status for binding: show name, last sync time, progress bar value
 * and message, connection state, backup device legend and hardware type, user and world. When the
 * base signals new device info, OnInfoUpdated turns the server's last full sync time into readable
 * text relative to the current time. UpdateProgressBar turns one progress report into both a bar
 * value and a text message. The message prefix comes from a per-instance cache keyed by progress
 * type.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.Backup
{
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Show;
    using Weltezo.General.Utilities;

    public class TitanNetStatusViewModel : TitanNetDeviceViewModel
    {
        private string showName;
        private string lastSyncTime;
        private float syncProgress;
        private string syncMessage;
        private TitanNetBackupConnectionState state;
        private string thisConsoleLegend;
        private string backupDeviceHardwareType;
        private string user;
        private string handleWorld;
        /// <summary>
        /// Cache of message prefixes per progress type. GetLoadSaveShowProgressMessage fills it
        /// lazily, so each type's description is built and rewritten once per instance.
        /// </summary>
        private  Dictionary<AcwLoadShowProgressType, string> syncMessages = new Dictionary<AcwLoadShowProgressType, string>();

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();
            // Info can hold other device information; the as-cast then gives null and LastSyncTime
            // keeps its previous text.
            var info = this.Info as AcwTitanNetBackupServerInformation;
            if (info != null)
            {
                // DateTime.Now is the moment the sync time is described against. The text is fixed
                // when info arrives and changes again only on the next OnInfoUpdated.
                this.LastSyncTime = info.LastFullSyncTime.GetNaturalLanguageModifiedTime(DateTime.Now, true);
            }
        }

        public string ShowName
        {
            get
            {
                return showName;
            }
            set
            {
                if (this.showName != value)
                {
                    this.showName = value;
                    this.OnPropertyChanged("ShowName");
                }
            }
        }

        public string LastSyncTime
        {
            get
            {
                return this.lastSyncTime;
            }
            set
            {
                if (this.lastSyncTime != value)
                {
                    this.lastSyncTime = value;
                    this.OnPropertyChanged("LastSyncTime");
                }
            }
        }

        public float SyncProgress
        {
            get
            {
                return this.syncProgress;
            }
            set
            {
                if (this.syncProgress != value)
                {
                    this.syncProgress = value;
                    this.OnPropertyChanged("SyncProgress");
                }
            }
        }

        public string SyncMessage
        {
            get
            {
                return this.syncMessage;
            }
            set
            {
                if (this.syncMessage != value)
                {
                    this.syncMessage = value;
                    this.OnPropertyChanged("SyncMessage");
                }
            }
        }

        /// <summary>
        /// On a cache miss, takes the type's description and replaces every case-sensitive
        /// "Loading" with "Syncing", so a description such as "Loading show" would be stored as
        /// "Syncing show". Later calls return the stored string.
        /// </summary>
        private string GetLoadSaveShowProgressMessage(AcwLoadShowProgressType type)
        {
            if (!syncMessages.ContainsKey(type))
            {
                syncMessages[type] = type.GetDescription().Replace("Loading", "Syncing");
            }
            return this.syncMessages[type];
        }

        public void UpdateProgressBar(LoadShowProgressInformation info)
        {
            // A null report leaves both the bar and the message unchanged.
            if (info != null)
            {
                // Scales the fractional value to a percentage: 0.456 gives 45.6.
                var progress = Convert.ToSingle(info.Value * 100f);
                // The bar gets the truncated whole percentage, so 45.6 becomes 45. The int cast
                // drops the fraction before the value is stored back as a float.
                this.SyncProgress = (int)progress;
                //Cannot use fancy string formatting here, since the string will never update...
                var type = this.GetLoadSaveShowProgressMessage(info.InfoType);
                // The text uses the unrounded value with the "##" format, which rounds, so 45.6
                // reads "46% Complete." while the bar shows 45. At exactly 0 the "##" pattern
                // prints no digits.
                this.SyncMessage = string.Format("{0}: {1:##}% Complete.", type, progress);
            }
        }

        public TitanNetBackupConnectionState State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Backed by the thisConsoleLegend field and notifies under the name BackupDeviceLegend.
        /// </summary>
        public string BackupDeviceLegend
        {
            get
            {
                return this.thisConsoleLegend;
            }
            set
            {
                if (this.thisConsoleLegend != value)
                {
                    this.thisConsoleLegend = value;
                    this.OnPropertyChanged("BackupDeviceLegend");
                }
            }
        }

        public string BackupDeviceHardwareType
        {
            get
            {
                return this.backupDeviceHardwareType;
            }
            set
            {
                if (this.backupDeviceHardwareType != value)
                {
                    this.backupDeviceHardwareType = value;
                    this.OnPropertyChanged("BackupDeviceHardwareType");
                }
            }
        }


        public string User
        {
            get
            {
                return user;
            }
            set
            {
                if (this.user != value)
                {
                    this.user = value;
                    this.OnPropertyChanged("User");
                }
            }
        }

        public string HandleWorld
        {
            get
            {
                return handleWorld;
            }
            set
            {
                if (this.handleWorld != value)
                {
                    this.handleWorld = value;
                    this.OnPropertyChanged("HandleWorld");
                }
            }
        }

    }
}
