/*
 * Holds what the main window displays: a version title, a start-up status, the URL prefix and, in
 * development builds, a text dump of server information. Each settable property raises
 * PropertyChanged only when its value changes, so assigning the same value again sends no
 * notification. App's OnStartup assigns TitanUrlPrefix and clears Status. In development mode it
 * also pushes device info into ServerInfo through the dispatcher.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Weltezo.Acw.Titan;
using System.Linq;

namespace TitanServer
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private string title = string.Empty;
        /// <summary>
        /// This is shown until startup finishes, when OnStartup sets Status to null.
        /// </summary>
        private string status = "Starting...";
        private string urlPrefix = string.Empty;
        private string debugData = string.Empty;
        private bool isDevelopment;
        private AcwTitanNetServerInformation serverInfo;

        public void Fill()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            var version = versionInfo.ProductVersion;
            TitanTitle = "Titan " + version;
            IsDevelopment = versionInfo.FilePrivatePart < 2;
        }

        #region Titan Properties
        
        public string TitanTitle { get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged(nameof(TitanTitle));
                }
            }
        }


        public string Status
        {
            get => status;
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }
        
        public string TitanUrlPrefix
        {
            get => urlPrefix;
            set
            {
                if (urlPrefix != value)
                {
                    urlPrefix = value;
                    OnPropertyChanged(nameof(TitanUrlPrefix));
                }
            }
        }
        
        public bool IsDevelopment
        {
            get => isDevelopment;
            set
            {
                if (isDevelopment != value)
                {
                    isDevelopment = value;
                    OnPropertyChanged(nameof(IsDevelopment));
                }
            }
        }

        /// <summary>
        /// This property is write-only. A null value is stored but leaves DebugData unchanged.
        /// </summary>
        public AcwTitanNetServerInformation ServerInfo
        {
            set
            {
                serverInfo = value;

                if (serverInfo == null)
                {
                    return;
                }

                // Each non-generic property becomes one "Name: value" line and generic-typed ones
                // are skipped. A final line adds the client count, which is blank when Clients is
                // null.
                var properties = serverInfo.GetType().GetRuntimeProperties().Where(p => !p.PropertyType.IsGenericType);
                DebugData = string.Join("\n", properties.Select(p => $"{p.Name}: {p.GetValue(serverInfo)}")) +
                            $"\nClients.Count: {serverInfo.Clients?.Count}";
            }
        }

        public string DebugData
        {
            get => debugData;
            set
            {
                if (debugData != value)
                {
                    debugData = value;
                    OnPropertyChanged(nameof(DebugData));
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
