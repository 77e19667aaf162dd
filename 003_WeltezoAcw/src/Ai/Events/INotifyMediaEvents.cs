/*
 * Declares the one-way operations that deliver media upload progress, completion and cancellation,
 * and surface changes, each as a collection of event data. The contract is tied to the MediaEvents
 * enum through the inherited generic interface.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Upload;

namespace Weltezo.Acw.Ai.Events {

    public interface INotifyMediaEvents : IAcwEventNotify<MediaEvents> {

        /// <summary>
        /// On each operation, IsOneWay means the caller gets no reply and does not wait for the
        /// handler. Each ServiceKnownType names a type the serializer must accept inside the
        /// collection, so a new payload type has to be listed here.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(MediaUploadData))]
        [ServiceKnownType(typeof(AcwEventData))]
        [ServiceKnownType(typeof(AcwUploadStatus))]
        [ServiceKnownType(typeof(UploadStatusNamePair))]
        void OnMediaUploadUpdate(AcwEventDataCollection<MediaUploadData> uploads);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(MediaUploadData))]
        [ServiceKnownType(typeof(AcwEventData))]
        [ServiceKnownType(typeof(AcwUploadStatus))]
        [ServiceKnownType(typeof(UploadStatusNamePair))]
        void OnMediaUploadComplete(AcwEventDataCollection<MediaUploadData> uploads);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(MediaUploadData))]
        [ServiceKnownType(typeof(AcwEventData))]
        [ServiceKnownType(typeof(AcwUploadStatus))]
        [ServiceKnownType(typeof(UploadStatusNamePair))]
        void OnMediaUploadCancelled(AcwEventDataCollection<MediaUploadData> uploads);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(TitanSurfaceEventData))]
        [ServiceKnownType(typeof(AcwEventData))]
        void OnTitanSurfaceChanged(AcwEventDataCollection<TitanSurfaceEventData> data);
    }
}
