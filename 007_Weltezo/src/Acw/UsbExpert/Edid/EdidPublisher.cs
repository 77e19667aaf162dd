/*
 * A client for uploading and downloading EDID data over the service's named pipe and for asking
 * what a panel's outputs support. Edid forwards every call to ConnectedChannel; its download and
 * query methods yield null when no channel is connected. EDIDOutputInformation carries an output's
 * maximum resolution and refresh rate. These are either set directly or looked up by index in two
 * static tables.
 */
namespace Weltezo.Acw.UsbExpert.Edid
{
    using Weltezo.Acw.UsbExpert;
    using Weltezo.Acw.UsbExpert.Edid;
    using Weltezo.Acw.UsbExpert.Contracts;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Microsoft.Win32;
    using System.ServiceModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Description: COM EDID Interface.
    /// </summary>
    #region COM Interop Class
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Edid : AcwSubscriberBase<IEdidPublisher>, IEdid
    {
        public Edid()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Edid"))
        {
        }

        #region IEdid Members
        /// <summary>
        /// Forwards the upload. With no connection it does nothing, and no result or error comes
        /// back here.
        /// </summary>
        public void UploadEdid(int panelId, int edidId, byte[] edidData)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.UploadEdid(panelId, edidId, edidData);
        }

        /// <summary>
        /// The internal and external downloads differ only in the service call they make; both
        /// return null when disconnected.
        /// </summary>
        public byte[] DownloadInternalEdid(int panelId, int edidId)
        {
            if (ConnectedChannel != null)
                return ConnectedChannel.DownloadInternalEdid(panelId, edidId);
            return null;
        }
        public byte[] DownloadExternalEdid(int panelId, int edidId)
        {
            if (ConnectedChannel != null)
                return ConnectedChannel.DownloadExternalEdid(panelId, edidId);
            return null;
        }

        /// <summary>
        /// Returns null when disconnected, so callers must test for null before enumerating.
        /// </summary>
        public IEnumerable<EDIDOutputInformation> GetOutputInformation(int panelId)
        {
            if (ConnectedChannel != null)
                return ConnectedChannel.GetOutputInformation(panelId);
            return null;
        }

        #endregion

    }
    #endregion

    [DataContract]
    public class EDIDOutputInformation : PanelItemValue
    {
        /// <summary>
        /// Index 0 maps to 0. FromResolutionTable selects from this table with the refresh-rate id.
        /// </summary>
        public static int[] RefreshRateTable = new int[]{ 0, 24, 25, 30, 50, 60, 75 };
        /// <summary>
        /// Each row is {horizontal, vertical}; row 0 is all zeros.
        /// </summary>
        private static int[][] ResolutionTable = new int[][]{ 
            new int[]{ 0, 0 }, 
            new int[]{ 720, 576 },
            new int[]{ 800, 700 },
            new int[]{ 1024, 768 },
            new int[]{ 1280, 720 },
            new int[]{ 1280, 768 },
            new int[]{ 1280, 1024 },
            new int[]{ 1360, 768 },
            new int[]{ 1400, 1050 },
            new int[]{ 1440, 900 },
            new int[]{ 1600, 900 },
            new int[]{ 1600, 1200 },
            new int[]{ 1920, 1080 },
            new int[]{ 1920, 1200 },
            new int[]{ 2048, 1080 },
            new int[]{ 3840, 2160 }
        };

        public EDIDOutputInformation()
        {}
        /// <summary>
        /// The arguments come horizontal first, vertical second. AllowsCustomEDID stays false.
        /// </summary>
        public EDIDOutputInformation(int maxHorizontalResolution, int maxVerticalResolution, int maxRefreshRate)
	    {
            this.MaxVerticalResolution = maxVerticalResolution;
            this.MaxHorizontalResolution = maxHorizontalResolution;
            this.MaxRefreshRate = maxRefreshRate;
	    }

        [DataMember]
        public int MaxVerticalResolution { get; set; }
        [DataMember]
        public int MaxHorizontalResolution { get; set; }
        [DataMember]
        public int MaxRefreshRate { get; set; }
        [DataMember]
        public Boolean AllowsCustomEDID { get; set; }

        /// <summary>
        /// Indexes both tables directly with no range check, so an id outside a table throws
        /// IndexOutOfRangeException. Example: resolutionId 3 and refreshRateId 5 give 1024 by 768
        /// at 60, and ids 0 and 0 give all zeros. AllowsCustomEDID is left false.
        /// </summary>
        public static EDIDOutputInformation FromResolutionTable(int resolutionId, int refreshRateId)
        {
            return new EDIDOutputInformation()
            {
                MaxHorizontalResolution = ResolutionTable[resolutionId][0],
                MaxVerticalResolution = ResolutionTable[resolutionId][1],
                MaxRefreshRate = RefreshRateTable[refreshRateId]
            };
        }
    }
}
