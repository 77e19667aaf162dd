using System;
using System.ServiceModel;
using System.IO;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Event args for New notification.
    /// </summary>
    public class NewEventArgs : EventArgs
    {
        /// <summary>
        /// The info value is stored as given, with no copy and no null check. Handlers should allow
        /// for null when no sender has set it.
        /// </summary>
        Titan.Show.NewShowInformation info;
        public virtual Titan.Show.NewShowInformation Info
        {
            get { return info; }
            set { info = value; }
        }
    }

    /// <summary>
    /// Event args for After New notification.
    /// </summary>
    public class AfterNewEventArgs : EventArgs
    {
        /// <summary>
        /// This has the same shape as NewEventArgs but is a separate type, so handlers can tell the
        /// after-new notification apart by its args type.
        /// </summary>
        Titan.Show.NewShowInformation info;
        public virtual Titan.Show.NewShowInformation Info
        {
            get { return info; }
            set { info = value; }
        }
    }

    /// <summary>
    /// Event args for New error notification.
    /// </summary>
    public class NewErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The exception is held here as data for the handler and is never thrown by this class.
        /// </summary>
        TitanNewShowException ex;

        /// <summary>
        /// Titan exception
        /// </summary>
        public virtual TitanNewShowException Ex
        {
            get { return ex; }
            set { ex = value; }
        }
    }
	
	/// <summary>
	/// Event args for loading finished notification.
	/// </summary>
    public class LoadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// All fields start at their defaults: null strings, and the default values of AcwClientId
        /// and AcwTitanShowFileType, until a sender assigns them.
        /// </summary>
        string showFullPath;
        string showName;
        AcwClientId clientId;
        Titan.Show.AcwTitanShowFileType loadType;
        /// <summary>
        /// Path to loaded show.
        /// </summary>
        public virtual string ShowFullPath
        {
            get { return showFullPath; }
            set { showFullPath = value; }
        }

        /// <summary>
        /// Loaded show name.
        /// </summary>
        public virtual string ShowName
        {
            get { return showName; }
            set { showName = value; }
        }

        /// <summary>
        /// The ID of the client that originated the load request.
        /// </summary>
        public virtual AcwClientId ClientId
        {
            // Handlers can compare this with their own client id to tell their own load requests
            // apart from other clients' requests.
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// The type of load that took place.
        /// </summary>
        public virtual Titan.Show.AcwTitanShowFileType LoadType
        {
            get { return loadType; }
            set { loadType = value; }
        }
    }
	
	/// <summary>
	/// LoadProgressEventArgs: Event args for loading progress notification.
	/// </summary>
    public class LoadProgressEventArgs : EventArgs
    {
        string status;
        float progress;

        /// <summary>
        /// Load status descriptor.
        /// </summary>
        public virtual string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Load progress (0..1).
        /// </summary>
        public virtual float Progress
        {
            // The 0..1 range is not enforced; any float, including values outside that range or
            // NaN, is stored as given.
            get { return progress; }
            set { progress = value; }
        }
    }

    /// <summary>
    /// LoadShowProgressEventArgs: Event args for loading progress notification.
    /// </summary>
    public class LoadShowProgressEventArgs : EventArgs
    {
        /// <summary>
        /// This carries a LoadShowInformationNotification object, while LoadProgressEventArgs
        /// carries a status string and a float.
        /// </summary>
        Titan.Show.LoadShowInformationNotification info;

        /// <summary>
        /// Load progress notification.
        /// </summary>
        public virtual Titan.Show.LoadShowInformationNotification Info
        {
            get { return info; }
            set { info = value; }
        }
    }
	
	/// <summary>
	/// Event args for loading error notification.
	/// </summary>
    public class LoadErrorEventArgs : EventArgs
    {
        TitanLoadShowException ex;

        /// <summary>
        /// Titan exception
        /// </summary>
        public virtual TitanLoadShowException Ex
        {
            get { return ex; }
            set { ex = value; }
        }
    }

    /// <summary>
    /// Event args for loading warning notification.
    /// </summary>
    public class LoadWarningEventArgs : EventArgs
    {
        /// <summary>
        /// Warnings carry a TitanLoadShowLoadXmlException, a different type from the
        /// TitanLoadShowException used in LoadErrorEventArgs.
        /// </summary>
        TitanLoadShowLoadXmlException ex;

        /// <summary>
        /// Titan exception
        /// </summary>
        public virtual TitanLoadShowLoadXmlException Ex
        {
            get { return ex; }
            set { ex = value; }
        }
    }
	
	/// <summary>
	/// Event args for save finished notification.
	/// </summary>
    public class SaveFinishedEventArgs : EventArgs
    {
        string showFullPath;
        string showName;
        AcwClientId clientId;
        Titan.Show.AcwTitanShowFileType saveType;
        /// <summary>
        /// progressReport defaults to null, so handlers should check it before reading from it.
        /// </summary>
        SaveShowProgressInformation progressReport;

        /// <summary>
        /// Path to saved show.
        /// </summary>
        public virtual string ShowFullPath
        {
            get { return showFullPath; }
            set { showFullPath = value; }
        }

        /// <summary>
        /// Saved show name.
        /// </summary>
        public virtual string ShowName
        {
            get { return showName; }
            set { showName = value; }
        }

        /// <summary>
        /// The ID of the client that originated the save request.
        /// </summary>
        public virtual AcwClientId ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// The type of save that took place.
        /// </summary>
        public virtual Titan.Show.AcwTitanShowFileType SaveType
        {
            get { return saveType; }
            set { saveType = value; }
        }

        /// <summary>
        /// The Save show progress information
        /// </summary>
        public virtual SaveShowProgressInformation ProgressReport
        {
            get { return progressReport; }
            set { progressReport = value; }
        }
    }

    /// <summary>
    /// Event args for saving progress notification.
    /// </summary>
    public class SaveProgressEventArgs : EventArgs
    {
        string status;
        float progress;

        /// <summary>
        /// Save status descriptor.
        /// </summary>
        public virtual string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Save progress (0..1).
        /// </summary>
        public virtual float Progress
        {
            // As with load progress, the range here is documented but not checked.
            get { return progress; }
            set { progress = value; }
        }
    }

    /// <summary>
    /// Event args for saving error notification.
    /// </summary>
    public class SaveErrorEventArgs : EventArgs
    {
        TitanSaveShowException ex;

        /// <summary>
        /// Titan exception
        /// </summary>
        public  virtual TitanSaveShowException Ex
        {
            get { return ex; }
            set { ex = value; }
        }
    }

    /// <summary>
    /// Event args for saveAs stream to client finished notification.
    /// </summary>
    public class ClientStreamSaveFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Status is false until a sender sets it, so an args object that was never filled in reads
        /// as a failed save.
        /// </summary>
        bool status;
        string serverFilePath;
        string clientFilePath;
        AcwClientId clientId;

        /// <summary>
        /// Ref to if stream save worked.
        /// </summary>
        public virtual bool Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Path to saved file on server.
        /// </summary>
        public virtual string ServerFilePath
        {
            get { return serverFilePath; }
            set { serverFilePath = value; }
        }

        /// <summary>
        /// Path to saved file on client.
        /// </summary>
        public virtual string ClientFilePath
        {
            get { return clientFilePath; }
            set { clientFilePath = value; }
        }

        /// <summary>
        /// Client id
        /// </summary>
        public virtual AcwClientId ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }
    }

    /// <summary>
    /// Event args for startup show failed notification
    /// </summary>
    public class StartupShowFailedEventArgs : EventArgs
    {
        /// <summary>
        /// State holds the default LoadStates value until a sender assigns one.
        /// </summary>
        Titan.Show.LoadStates state;
        /// <summary>
        /// Load States
        /// </summary>
        public virtual Titan.Show.LoadStates State
        {
            get { return state; }
            set { state = value; }
        }
    }

    /// <summary>
    /// Event args for streaming event notification
    /// </summary>
    public class StreamingEventEventArgs : EventArgs
    {
        /// <summary>
        /// The data is stored by reference with no copy, so changes made to the object elsewhere
        /// show through this property.
        /// </summary>
        Titan.Streaming.StreamingEventData streamingData;

        /// <summary>
        /// Streaming Event Data
        /// </summary>
        public virtual Titan.Streaming.StreamingEventData StreamingData
        {
            get { return streamingData; }
            set { streamingData = value; }
        }
    }
}
