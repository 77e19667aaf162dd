/*
 * Base class for handles that stand for a Titan item by an integer id. Each constructor passes
 * location, group or source data on to Handle and then sets titanId. The id comes from an explicit
 * value, from an AcwHandle's TitanId, or from a source that implements ITitanItemHandle. THandle
 * names the derived type, so copy constructors can read its TitanId and Controller. TState narrows
 * Info to a specific state type.
 */
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles
{
    public abstract class TitanItemHandle<THandle,TState>:Handle, ITitanItemHandle, ITitanItemHandle<int>
        where THandle:TitanItemHandle<THandle,TState> where TState:class,IStateInfo
    {
        protected int titanId;
        public virtual int TitanId
        {
            get { return titanId; }
            protected set { titanId = value; }
        }


        #region constructors

        /// <summary>
        /// The id defaults to 0, which the handle maps treat as an id not to map.
        /// </summary>
        public TitanItemHandle()
            : this(default(int))
        {
        }
       
        /// <summary>
        /// Constructor that takes just the titan id
        /// </summary>
        public TitanItemHandle(int titanId)
            : base()
        {
            this.titanId = titanId;
        }

        public TitanItemHandle(string group, int page, int index, int titanId): base(group,page,index)
        {
            this.titanId=titanId;
        }

        public TitanItemHandle(AcwHandleLocation location, AcwHandleDimensions dimensions, int titanId) : base(location,dimensions)
        {
            this.titanId=titanId;
        }

        public TitanItemHandle(HandleGroup group, int index, int titanId): base(group,index)
        {
            this.titanId=titanId;
        }

        /// <summary>
        /// Passes a null controller to the two-argument form.
        /// </summary>
        public TitanItemHandle(AcwHandle sourceHandle) : this(sourceHandle,null)
        {

        }

        public TitanItemHandle(AcwHandle sourceHandle, HandleController controller) : base(sourceHandle, controller)
        {
            this.titanId = sourceHandle.TitanId;
        }

        public TitanItemHandle(Handle sourceHandle) : base(sourceHandle)
        {
            // A source that is not a Titan item handle leaves the id at 0.
            ITitanItemHandle tSourceHandle = sourceHandle as ITitanItemHandle;
            if (tSourceHandle != null)
                this.titanId = tSourceHandle.TitanId;

        }

        /// <summary>
        /// Takes the controller from the source but uses the given id instead of the source's.
        /// </summary>
        public TitanItemHandle(Handle sourceHandle, int titanId) : this(sourceHandle, sourceHandle.Controller, titanId)
        {
            
        }
        
        public TitanItemHandle(Handle sourceHandle, HandleController controller, int titanId)
            : base(sourceHandle, controller)
        {
            this.titanId = titanId;
        }

        public TitanItemHandle(THandle sourceHandle) : this(sourceHandle,sourceHandle.Controller)
        {
        }
        public TitanItemHandle(THandle sourceHandle, HandleController controller) : this((Handle)sourceHandle, controller, sourceHandle.TitanId)
        {
        }

        /// <summary>
        /// Sets no id itself, so it stays 0 unless something else assigns it.
        /// </summary>
        public TitanItemHandle(HandleController controller, XmlNode node):base(controller,node)
        {
        }
        #endregion

        #region Properties

        public virtual new TState Info
        {
            // Returns null when the base Info is not a TState, because of the as cast.
            get { return base.Info as TState; }
        }
        #endregion // Properties



        #region Methods
        
        protected static string GetTypeHandlePath()
        {
            // Passes typeof(Handle) rather than the derived type.
            return Handle.GetHandlePath(typeof(Handle));
        }
        public Handle AsHandle()
        {
            return this;
        }
        #endregion // Methods

    }
}
