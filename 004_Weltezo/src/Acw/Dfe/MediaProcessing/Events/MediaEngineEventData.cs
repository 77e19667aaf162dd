/*
 * Event data for a media engine change at a surface and layer, or at a bank and media slot, on a
 * node; its key is built once in the constructor from those indices.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Titan.Media.Events;

namespace Weltezo.Acw.Dfe.MediaProcessing.Events
{
    [DataContract]
    public class MediaEngineEventData : AcwEventData
    {
        public MediaEngineEventData(AcwMediaEngineChangeType type, int surfaceId, int layerId, int bankIndex,
            int mediaIndex, string nodeId)
        {
            Type = type;
            SurfaceId = surfaceId;
            LayerId = layerId;
            BankIndex = bankIndex;
            MediaIndex = mediaIndex;
            NodeId = nodeId;
            // Key is set only here, so later changes to the index properties leave Key unchanged.
            Key = BuildKey();
        }

        [DataMember]
        public AcwMediaEngineChangeType Type {
            get;
            set;
        }

        [DataMember]
        public int SurfaceId {
            get;
            set;
        }

        [DataMember]
        public int LayerId {
            get;
            set;
        }

        [DataMember]
        public int BankIndex {
            get;
            set;
        }

        [DataMember]
        public int MediaIndex {
            get;
            set;
        }

        [DataMember]
        public string NodeId {
            get;
            set;
        }

        public override object BuildKey()
        {
            ulong major = 0, minor = 0;

            // A non-zero surface or layer picks the surface pair, and only when both are 0 does
            // the bank pair form the key. Surface 2 with layer 5 gives 0x0000000200000005, the
            // same value as bank 2 with media 5.
            if (SurfaceId != 0 || LayerId != 0)
            {
                major = (ulong) SurfaceId << 32;
                // The uint cast stops a negative LayerId from sign-extending into the upper 32
                // bits of the key.
                minor = (uint) LayerId;
            }
            else
            {
                major = (ulong) BankIndex << 32;
                minor = (uint) MediaIndex;
            }

            return major | minor;
        }
    }
}
