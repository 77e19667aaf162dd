using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles.Messages;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// The Master Handle Class
    /// </summary>
    public class MasterHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
    {
        #region Constructors

        /// <summary>
        /// Default Constructor for a Master handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        public MasterHandle(string group, int page, int index, AcwMaster type, int titanId)
            : base(group, page, index)
        {
            this.Master = type;
            this.MasterId = titanId;
        }
        
        /// <summary>
        /// Default Constructor for a Master handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        public MasterHandle(string group, int page, int index, int titanId)
            : base(group, page, index)
        {
            this.MasterId = titanId;
        }

        /// <summary>
        /// Default protected constructor
        /// </summary>
        protected MasterHandle() : base() { }

        /// <summary>
        /// Creates a new instance of the Master class
        /// </summary>
        /// <param name="node"></param>
        /// <param name="controller"></param>
        public MasterHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        #endregion

        #region Public Information Properties

        

        /// <summary>
        /// Hides the base Info with the typed view; the as cast yields null when there is no
        /// controller or the info is another type.
        /// </summary>
        public new Weltezo.Titan.Controllers.Info.MastersStateInfo Info
        {
            get
            {
                // cast the return type as it is guaranteed
                // to be the correct handle state type
                return base.Info as Weltezo.Titan.Controllers.Info.MastersStateInfo;
            }
        }


        #endregion Public Information Properties

        #region Private Variables

        /// <summary>
        /// The Master type for the handle
        /// </summary>
        private AcwMaster master;

        /// <summary>
        /// The Master Id on the titan console
        /// </summary>
        protected int masterId;

        /// <summary>
        /// Indicates if the Progress Bar is positive only, so that the value is represented 
        /// between 0 and 50%, or if it is +- / -- so that values can be represented from 
        /// +ve to -ve.  The option defaults to false, which is the 
        /// positive only setting (+-/--)
        /// </summary>
        private bool invertprogressbar = false;

        #endregion Private Variables
        
        // Used for serialisation
        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }
        
        /// <summary>
        /// The name of the Node when this handle is serialised
        /// </summary>
        private const string handleName = "Master";
        /// <summary>
        /// Hides the base XmlNodeName, so Handle.XmlNodeName still returns "handle"; only
        /// VirtualXmlNodeName sees this value.
        /// </summary>
        public new const string XmlNodeName = "masterHandle";
        
        public override string HandleName
        {
            get { return handleName; }
        }
        
        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        /// <summary>
        /// The Type of the Master for the handle
        /// </summary>
        public AcwMaster Master
        {
            get
            {
                return master;
            }
            set
            {
                // Notification is raised only on a real change, using "Master" as the property
                // name.
                if (!(master.Equals(value)))
                {
                    master = value;
                    NotifyPropertyChanged(handleName, value.ToString(), MenuPropertyAuthorTypes.Workspace);
                }
            }
        }
        
        public int MasterId
        {
            get {
                return masterId;
            }
            set
            {
                masterId = value;
            }
        }

        /// <summary>
        /// The Setting for the Invert Progress Bar Property
        /// </summary>
        public bool InvertProgressBar
        {
            get { return invertprogressbar; }
            set 
            {
                if (invertprogressbar != value)
                {
                    invertprogressbar = value;
                }
            }
        }


        public override void SetProperty(string propertyId, string propertyValue, MenuPropertyAuthorTypes author)
        {
            // A "Master" value that fails to parse is dropped silently rather than reaching the
            // base, which would throw.
            if (propertyId == handleName)
            {
                AcwMaster master;

                if (AcwMaster.TryParse(propertyValue, out master))
                {
                    Master = master;
                    return;
                }
            }
            else
            {
                base.SetProperty(propertyId, propertyValue, author);    
            }
        }

        public override Dictionary<string, string> GetAllProperties()
        {
            Dictionary<string, string> baseProperties = base.GetAllProperties();
            baseProperties[handleName] = this.master.ToString();

            return baseProperties;
        }

        public override string ToString()
        {
            return Master.GetDescription();
        }

        public string HandleLocation
        {
            get
            {
                // Index is shown one-based, e.g. index 0 displays as 1. Needs a controller, as it
                // indexes it by group.
                return string.Format("{0} Page: {1} Index: {2}",
                    this.GroupName,
                    this.Controller[this.Group].GetPageName(this.Page, HandleGroup.PageNameFormat.LegendIfSetLabelOtherwise),
                    Index + 1);
            }
        }
        
        protected override void SaveAttributes(XmlWriter writer)
        {
            base.SaveAttributes(writer);
        }

        protected override void LoadAttributes(XmlNode node)
        {
            /*
             * Load the master type of the handle
             */
            XmlNode attribute = node.SelectSingleNode("@type");
            // Type is read before the base attributes so a missing or bad type leaves Master at
            // its default without stopping the load.
            if (attribute != null)
            {
                AcwMaster masterType;
                if (AcwMaster.TryParse(attribute.Value, out masterType))
                {
                    this.Master = masterType;
                }
            }
            
            base.LoadAttributes(node);
            
        }

        #region ITitanItemHandle Members


        public int TitanId
        {
            get { return MasterId; }
        }

        #endregion
    }
}
