/*
 * Holds workspace state; Icon comes from Info when it is set, otherwise it falls back to the base
 * StateInfo icon.
 */
namespace Weltezo.Titan.Controllers.Info
{
    public class WorkspaceStateInfo : StateInfo
    {
        public WorkspaceInformation Info { get; set; }

        public override int Icon
        {
            get
            {
                if (this.Info != null)
                {
                    return this.Info.Icon;
                }

                return base.Icon;
            }
        }        
    }
}
