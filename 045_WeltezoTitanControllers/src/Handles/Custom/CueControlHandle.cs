/*
 * Extends a fixture control handle with the id of the cue it belongs to, and adds
 * ".CueFixtureControl" to the inherited handle path.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class CueControlHandle : FixtureControlHandle
    {
        protected int cueId;
        private const string handleName = "CueFixtureControl";

        protected CueControlHandle()
        {
        }

        public CueControlHandle(CueControlHandle handle) : base(handle)
        {
        }

        /// <summary>
        /// This constructor does not assign cueId, so it stays 0 unless a subclass sets the
        /// protected field.
        /// </summary>
        public CueControlHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }


        /// <summary>
        /// Only cueId is stored here; fixtureId and controlId are handled by FixtureControlHandle.
        /// </summary>
        public CueControlHandle(int cueId, int fixtureId, int controlId) : base(fixtureId, controlId)
        {
            this.cueId = cueId;
        }

        public int CueId
        {
            get
            {
                return cueId;
            }
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }
    }
}
