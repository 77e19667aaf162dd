/*
 * Key profile handle that also records the show it was imported from. Note that the profile id is
 * passed to KeyProfileHandle before group, page and index. Its path is the key profile path plus
 * ".ImportKeyprofile", for example "<base>.KeyProfile.ImportKeyprofile".
 */
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class ImportKeyProfileHandle : KeyProfileHandle, IImportHandle
    {
        private const string handleName = "ImportKeyprofile";
        public const string XmlNodeName = "importKeyprofileHandle";

        protected ImportKeyProfileHandle()
        {
        }

        public ImportKeyProfileHandle(string group, int page, int index, int profileId, AcwShowId showId)
            : base(profileId, group, page, index)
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
