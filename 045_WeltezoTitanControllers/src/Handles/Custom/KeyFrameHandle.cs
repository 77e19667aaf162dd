/*
 * Handles for effect-editor key frames and the shapes that hold them. A KeyFrameHandle stores its
 * key frame id as TitanId and finds its owning shape through the controller, using Info.ShapeId
 * and the KeyFrameShapeHandle node name as the lookup key. KeyFrameShapeHandle lists its key frame
 * ids sorted by start time, which KeyFrameHandle uses to work out its position within the shape.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
// ReSharper disable PossibleMultipleEnumeration

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class KeyFrameHandle : TitanItemHandle<KeyFrameHandle, KeyFrameStateInfo>, IUnfoldHandle
    {
        private const string handleName = "KeyFrame";
        public const string XmlNodeName = "keyFrameHandle";

        protected KeyFrameHandle()
        {
        }

        /// <summary>
        /// Chains to the positional constructor with an empty group, page 0 and index 0.
        /// </summary>
        public KeyFrameHandle(int keyFrameId)
            :this(string.Empty, 0, 0, keyFrameId)
        {
        }

        public KeyFrameHandle(string group, int page, int index, int keyFrameId) 
            : base(group, page, index, keyFrameId)
        {
        }

        public KeyFrameHandle(HandleGroup group, int index, int keyFrameId)
            : base(@group, index, keyFrameId)
        {
        }


        public KeyFrameHandle(KeyFrameHandle handle) : base(handle)
        {
        }

        public KeyFrameHandle(AcwHandle handle, HandleController controller) 
            : base(handle, controller)
        {
        }

        public KeyFrameHandle(HandleController controller, XmlNode node) 
            : base(controller, node)
        {
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        /// <summary>
        /// The cached shape handle is fetched again when none is cached or its id no longer matches
        /// Info.ShapeId. While Info is null, the last cached value is returned unchanged, and it
        /// may be null. The lookup result is cast with as, so a handle found that is not a
        /// KeyFrameShapeHandle is stored as null.
        /// </summary>
        public Handle SourceHandle
        {
            get
            {
                if (Info != null)
                {
                    if (_sourceHandle == null || _sourceHandle.TitanId != Info.ShapeId)
                    {
                        _sourceHandle = Controller.GetHandleFromId(KeyFrameShapeHandle.XmlNodeName ,Info.ShapeId) as KeyFrameShapeHandle;
                    }
                }

                return _sourceHandle;
            }
            set
            {
                
            }
        }

        private KeyFrameShapeHandle _sourceHandle;
        
        /// <summary>
        /// Counts the ids that come before this handle's TitanId in start-time order: for ordered
        /// ids 7, 3, 9 and TitanId 3 the result is 1. If TitanId is not among them, every id is
        /// counted, giving 3 here. It returns -1 when there is no shape handle or no info.
        /// </summary>
        public int GetIndex()
        {
            if (SourceHandle is KeyFrameShapeHandle shapeHandle && Info != null)
            {
                return shapeHandle.GetKeyFrameIds().TakeWhile(id => id != TitanId).Count();
            }
            else
            {
                return -1;
            }
        }
    }


    public class KeyFrameShapeHandle : TitanItemHandle<KeyFrameShapeHandle, ShapeStateInfo>
    {
        public const string XmlNodeName = "KeyFrameShapeHandle";

        /// <summary>
        /// Among this class's constructors, only this one places the handle in the "Unassigned"
        /// group.
        /// </summary>
        public KeyFrameShapeHandle(int shapeId) : base(shapeId)
        {
            Group = "Unassigned";
        }

        public KeyFrameShapeHandle(KeyFrameShapeHandle handle) : base(handle)
        {
        }

        public KeyFrameShapeHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public KeyFrameShapeHandle(HandleController controller, XmlNode node) : base(controller, node)
        {
        }

        protected KeyFrameShapeHandle()
        {
        }

        public override string HandleName
        {
            get
            {
                return "KeyFrameShape";
            }
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{HandleName}";
        }

        /// <summary>
        /// Returns a lazy query, so the key frames are read and sorted again on each enumeration.
        /// OrderBy is stable, so frames with equal start times keep their stored order. The result
        /// is empty when Info is missing or its shape information is not a KeyFrameShapeInfo.
        /// </summary>
        public IEnumerable<int> GetKeyFrameIds()
        {
            if (Info != null)
            {
                if (Info.EffectEditorShapeInformation is KeyFrameShapeInfo keyFrameShapeInfo)
                {
                    return keyFrameShapeInfo.KeyFrames.OrderBy(frame => frame.StartTime).Select(frame => frame.Id);
                }
            }

            return Enumerable.Empty<int>();
        }
    }
}
