using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State info relating to a set list.
    /// </summary>
    public class SetListStateInfo : StateInfo
    {
        /// <summary>
        /// Information relating to the setlist.
        /// </summary>
        private AcwSetListInformation setListInfo;

        /// <summary>
        /// Gets or sets the information relating to the setlist.
        /// </summary>
        public AcwSetListInformation SetListInfo
        {
            get { return setListInfo; }
            // Setting this raises no event; Updated has to be raised separately if listeners need
            // to know.
            set { setListInfo = value; }
        }
    }
}
