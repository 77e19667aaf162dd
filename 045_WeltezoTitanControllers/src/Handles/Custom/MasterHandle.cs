/*
 * Represents a master as a titan item handle whose TitanId is the master id, plus an AcwMaster
 * value exposed as the "Master" menu property. Every change to that value, whether it comes from
 * the property menu, the constructors or the type XML attribute, goes through the Master setter.
 * The setter raises a change notification only when the value actually differs.
 */
using System.Collections.Generic;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class MasterHandle : TitanItemHandle<MasterHandle, MastersStateInfo>
    {
        private const string handleName = "Master";
        public new const string XmlNodeName = "masterHandle";

        public MasterHandle(string group, int page, int index, AcwMaster type, int titanId) : base(group, page, index, titanId)
        {
            Master = type;
        }

        public MasterHandle(string group, int page, int index, int titanId)
            : base(group, page, index, titanId)
        {

        }

        protected MasterHandle()
        {
        }

        public MasterHandle(HandleController controller, XmlNode node) : base(controller, node)
        {
        }

        public MasterHandle(MasterHandle handle) : base(handle)
        {
            Master = handle.Master;
        }

        public MasterHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        private AcwMaster master;

        public AcwMaster Master
        {
            get { return master; }
            set
            {
                // Equal values are ignored, so setting the same master again raises no
                // notification. The notification carries the property id "Master" and the value's
                // string form.
                if (!master.Equals(value))
                {
                    master = value;
                    NotifyPropertyChanged(handleName, value.ToString(), MenuPropertyAuthorTypes.ViewModel);
                }   
            }
        }

        public int MasterId
        {
            get
            {
                return TitanId;
            }
        }

        [System.Obsolete]
        public void SetMasterId(int id)
        {
            TitanId = id;
        }

        public bool MasterLevelInverted { get; set; }

        /// <summary>
        /// A "Master" value that AcwMaster.TryParse rejects is ignored without error; every other
        /// property id goes to the base.
        /// </summary>
        public override void SetProperty(string propertyId, string propertyValue, MenuPropertyAuthorTypes author)
        {
            if (propertyId == handleName)
            {
                if (AcwMaster.TryParse(propertyValue, out var m))
                {
                    Master = m;
                }
            }
            else
            {
                base.SetProperty(propertyId, propertyValue, author);
            }
        }

        public override Dictionary<string, string> GetAllProperties()
        {
            var result = base.GetAllProperties();

            // Overwrites any "Master" entry the base may already have produced.
            result[handleName] = master.ToString();

            return result;
        }

        public override string ToString()
        {
            return Master.GetDescription();
        }

        /// <summary>
        /// Shows a one-based index, so Index 0 is displayed as "Index: 1". The page name comes from
        /// the controller entry for this handle's Group, formatted with LegendIfSetLabelOtherwise.
        /// </summary>
        public string HandleLocation => $@"{GroupName} Page: {Controller[Group].GetPageName(Page, HandleGroup.PageNameFormat.LegendIfSetLabelOtherwise)} Index: {Index + 1}";

        protected override void SaveAttributes(System.Xml.XmlWriter writer)
        {
            base.SaveAttributes(writer);
        }

        /// <summary>
        /// The type attribute is applied before the base attributes load; a missing or unparseable
        /// type leaves Master unchanged.
        /// </summary>
        protected override void LoadAttributes(XmlNode node)
        {

            var typeNode = node.SelectSingleNode("@type");
            if (typeNode != null && AcwMaster.TryParse(typeNode.Value, out var typeValue))
            {
                Master = typeValue;
            }

            base.LoadAttributes(node);
        }
    }
}
