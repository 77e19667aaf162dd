/*
 * Handle for a console user, identified by an integer user id that also serves as its TitanId. New
 * handles default to the "Users" assign group, and the path segment is ".Users" as well. It
 * permits an icon and legend, and its Info is typed to UserStateInfo.
 */
using System.Xml;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class UserHandle : Controllers.Handles.Handle, ITitanItemHandle, ITitanItemHandle<int>
    {
        private const string defaultAssignGroup = "Users";
        private const string handleName = "Users";
        public const string XmlNodeName = "userHandle";

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// Stays -1 until a constructor or the UserId setter assigns a value. The protected and XML
        /// constructors here do not set it, and this class reads no user id from the node itself.
        /// </summary>
        protected int userId = -1;

        protected UserHandle()
        {
        }

        public UserHandle(string group, int page, int index, int userId)
            : base(group, page, index)
        {
            this.userId = userId;
        }

        public UserHandle(HandleGroup group, int index, int userId)
            : base(group, index)
        {
            this.userId = userId;
        }

        public UserHandle(HandleController handleController, XmlNode node)
            : base(handleController, node)
        {
        }

        public new UserStateInfo Info
        {
            get
            {
                return base.Info as UserStateInfo;
            }
        }

        /// <summary>
        /// Always true for user handles, whatever their state.
        /// </summary>
        public override bool CanHaveIconAndLegend
        {
            get { return true; }
        }

        public override string DefaultAssignGroup
        {
            get { return defaultAssignGroup; }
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

        /// <summary>
        /// Mirrors UserId, so a change made through the UserId setter changes the Titan id too.
        /// </summary>
        public int TitanId
        {
            get { return UserId; }
        }
    }
}
