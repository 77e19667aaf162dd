/*
 * Represents a fixture group as a titan item handle that can take part in level matching through
 * its IsMatched flag. Loading accepts two XML forms: groupTitanId gives the titan id directly,
 * while a groupId attribute marks an old-format file and keeps that number in fixtureGroupUserId
 * until PatchUpOldStyleHandle swaps in a resolved id. Saving writes only groupTitanId.
 */
using System;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class GroupHandle : TitanItemHandle<GroupHandle, Info.GroupStateInfo>, ILevelMatchHandle
    {
        public const string XmlNodeName = "groupHandle";

        /// <summary>
        /// Holds the groupId number from old-format files. It is not a titan id and is reset to 0
        /// once the handle is patched.
        /// </summary>
        protected int fixtureGroupUserId;

        private bool loadedFromOldFile;

        protected bool isMatched;

        [Obsolete]
        public int OldFileFormatUserId
        {
            get
            {
                return fixtureGroupUserId;
            }
            set
            {
                fixtureGroupUserId = value;
            }
        }

        public bool LoadedFromOldFile
        {
            get
            {
                return loadedFromOldFile;
            }
            set
            {
                loadedFromOldFile = value;
            }
        }

        public int GroupId => base.TitanId;

        public override string DefaultAssignGroup => "Groups";

        public override string HandleName => "Group";

        public override string VirtualXmlNodeName => "groupHandle";

        public bool IsMatched
        {
            get
            {
                return isMatched;
            }
            set
            {
                isMatched = value;
            }
        }

        [Obsolete]
        public void PatchUpOldStyleHandle(int id)
        {
            base.TitanId = id;
            OldFileFormatUserId = 0;
            LoadedFromOldFile = false;
            base.OnContentChange(Acw.Titan.AcwClientId.Empty);
        }

        protected GroupHandle()
        {
        }

        public GroupHandle(string group, int page, int index, int groupId)
            : base(group, page, index, groupId)
        {
        }

        public GroupHandle(HandleGroup group, int index, int groupId)
            : base(group, index, groupId)
        {
        }

        public GroupHandle(HandleController handleController, XmlNode node)
            : base(handleController, node)
        {
        }

        public GroupHandle(GroupHandle handle)
            : base(handle)
        {
        }

        public GroupHandle(Acw.Titan.Handles.AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        protected override string BuildHandlePath()
        {
            return $"{base.BuildHandlePath()}.{"Group"}";
        }

        protected override void SaveAttributes(XmlWriter writer)
        {
            // Written before the base attributes, the reverse of FixtureHandle; loading looks
            // attributes up by name, so their order in the node does not matter.
            writer.WriteAttributeString("groupTitanId", base.TitanId.ToString());
            base.SaveAttributes(writer);
        }

        protected override void LoadAttributes(XmlNode node)
        {
            // Unlike FixtureHandle, the base loads first. If both attributes are present,
            // groupTitanId still sets TitanId and LoadedFromOldFile stays true.
            base.LoadAttributes(node);
            XmlNode xmlNode = node.SelectSingleNode("@groupId");
            if (xmlNode != null)
            {
                fixtureGroupUserId = int.Parse(xmlNode.Value);
                LoadedFromOldFile = true;
            }
            xmlNode = node.SelectSingleNode("@groupTitanId");
            if (xmlNode != null)
            {
                base.TitanId = int.Parse(xmlNode.Value);
            }
        }

        internal override void LeavingCurrentPage()
        {
            // A match does not carry over to another page, so the flag is cleared before the base
            // handles the page change.
            IsMatched = false;
            base.LeavingCurrentPage();
        }
    }
}
