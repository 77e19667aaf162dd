/*
 * User handle that also records the AcwShowId of the show the user came from. Group, page, index
 * and user id go to UserHandle in that order. The path gains a further ".ImportUser" segment, for
 * example "<base>.Users.ImportUser".
 */
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class ImportUserHandle : UserHandle, IImportHandle
    {
        private const string handleName = "ImportUser";
        public const string XmlNodeName = "importUserHandle";

        protected ImportUserHandle()
        {
        }

        public ImportUserHandle(string group, int page, int index, int userId, AcwShowId showId)
            : base(group, page, index, userId)
        {
            ShowId = showId;
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public AcwShowId ShowId { get; set; }
    }
}
