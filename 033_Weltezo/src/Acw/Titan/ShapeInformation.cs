/*
 * Serializable summary of one shape: its id, name, icon, playback id pair, reversed and off flags,
 * and per-fixture information keyed by an int.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan.Shapes.Events;
using System.Runtime.Serialization;
using System.Drawing;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class ShapeInformation : IExtensibleDataObject
    {
        private int id;
        private string name;
        private string icon;
        /// <summary>
        /// DataContractSerializer builds objects without running field initializers, so this
        /// default and the empty dictionary below apply only to objects made with new. A
        /// deserialized object takes these values from the data.
        /// </summary>
        private AcwPlaybackIdPair playbackIds = AcwPlaybackIdPair.Empty;
        private bool reversed;
        private bool off;
        private Dictionary<int, ShapeFixtureInformation> fixtures = new Dictionary<int, ShapeFixtureInformation>();
        private ExtensionDataObject extensionDataField;

        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public AcwPlaybackIdPair PlaybackIds
        {
            get { return playbackIds; }
            set { playbackIds = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        [DataMember]
        public bool Reversed
        {
            get { return reversed; }
            set { reversed = value; }
        }

        [DataMember]
        public bool Off
        {
            get { return off; }
            set { off = value; }
        }

        /// <summary>
        /// The setter replaces the whole dictionary and accepts null, so code reading Fixtures
        /// cannot assume the initial empty dictionary is still there.
        /// </summary>
        [DataMember]
        public Dictionary<int, ShapeFixtureInformation> Fixtures
        {
            get { return fixtures; }
            set { fixtures = value; }
        }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
    }
}
