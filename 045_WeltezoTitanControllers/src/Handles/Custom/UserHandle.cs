/*
 * Handle for a user, keyed by Titan id and exposed as UserId. It uses Users as both its default
 * assign group and its handle name.
 */
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class UserHandle : TitanItemHandle<UserHandle, UserStateInfo>
  {
    private const string defaultAssignGroup = "Users";
    private const string handleName = "Users";
    public const string XmlNodeName = "userHandle";

    public int UserId => this.TitanId;

    protected UserHandle()
    {
    }

    public UserHandle(string group, int page, int index, int userId)
      : base(group, page, index, userId)
    {
    }

    public UserHandle(HandleGroup group, int index, int userId)
      : base(group, index, userId)
    {
    }

    public UserHandle(HandleController handleController, XmlNode node)
      : base(handleController, node)
    {
    }

    public UserHandle(UserHandle handle)
      : base(handle)
    {
    }

    public UserHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    /// <summary>
    /// Returns true, so user handles can carry an icon and a legend.
    /// </summary>
    public override bool CanHaveIconAndLegend => true;

    public override string DefaultAssignGroup => "Users";

    public override string HandleName => "Users";

    /// <summary>
    /// The path ends in .Users, matching HandleName.
    /// </summary>
    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Users");

    public override string VirtualXmlNodeName => "userHandle";
  }
}
