using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The size, rate and format of a video stream.
    /// </summary>
    [DataContract]
    public class VideoStreamSettings : IExtensibleDataObject
    {
        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public float FramesPerSecond { get; set; }

        [DataMember]
        public Weltezo.Acw.Graphics.GraphicFormats Format { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
