/*
 * Handle for a single key frame, identified by TitanId. It resolves its owning shape's handle
 * through the controller, using the shape id carried in the key frame's state info. GetIndex
 * reports the key frame's position within that shape's key frame ids. The path gains ".KeyFrame"
 * and the handle saves as "keyFrameHandle".
 */
using Weltezo.Acw.Filing;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;
using System.Linq;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class KeyFrameHandle : Controllers.Handles.Handle, IUnfoldHandle, ITitanItemHandle, ITitanItemHandle<int>
    {
        private const string handleName = "KeyFrame";
        public const string XmlNodeName = "keyFrameHandle";

        protected KeyFrameHandle()
        {
        }

        /// <summary>
        /// Uses an empty group name with page 0 and index 0.
        /// </summary>
        public KeyFrameHandle(int keyFrameId)
            : this(string.Empty, 0, 0, keyFrameId)
        {
        }

        public KeyFrameHandle(string group, int page, int index, int keyFrameId)
            : base(group, page, index)
        {
            TitanId = keyFrameId;
        }

        public KeyFrameHandle(HandleGroup group, int index, int keyFrameId)
            : base(group, index)
        {
            TitanId = keyFrameId;
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        public new KeyFrameStateInfo Info
        {
            get
            {
                return base.Info as KeyFrameStateInfo;
            }
        }

        public Controllers.Handles.Handle SourceHandle
        {
            get
            {
                // The cached shape handle is looked up again only when there is none yet or its
                // TitanId no longer matches Info.ShapeId. When Info is null, the last cached
                // handle is returned unchanged.
                if (Info != null)
                {
                    if (sourceHandle == null || sourceHandle.TitanId != Info.ShapeId)
                    {
                        sourceHandle = Controller.GetHandleFromId("KeyFrameShapeHandle", Info.ShapeId) as KeyFrameShapeHandle;
                    }
                }
                return sourceHandle;
            }
            set
            {

            }
        }

        private KeyFrameShapeHandle sourceHandle;   

        #region ITitanItemHandle Members

        public int TitanId { get; set; }

        #endregion


        /// <summary>
        /// Counts the ids before this key frame's TitanId. For ids [4, 7, 9] and TitanId 9 the
        /// result is 2. If the id is absent, the count covers the whole list, so [4, 7] gives 2.
        /// The result is -1 when no shape handle resolves.
        /// </summary>
        public int GetIndex()
        {
            if (SourceHandle is KeyFrameShapeHandle)
            {
                var handle = SourceHandle as KeyFrameShapeHandle;
                
                return handle.GetKeyFrameIds().TakeWhile(id => id != TitanId).Count();
            }
            return -1;
        }                
    }
}
