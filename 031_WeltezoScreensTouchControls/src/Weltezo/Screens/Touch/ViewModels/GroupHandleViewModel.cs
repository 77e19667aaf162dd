using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Info;
using System.Linq;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// This <see cref="HandleViewModel"/> extension for <see cref="GroupInfo"/>.
    /// </summary>
    public class GroupHandleViewModel : HandleViewModel
    {
        #region Fields

        /// <summary>
        /// Maintains a record of the master level.
        /// </summary>
        private float level;

        /// <summary>
        /// Maintains a record of the bar level.
        /// </summary>
        private float barlevel;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupHandleViewModel"/> class.
        /// </summary>
        public GroupHandleViewModel()
        {
        }

        /// <summary>
        /// Gets the <see cref="GroupStateInfo"/> for the handle.
        /// </summary>
        protected GroupStateInfo GroupInfo
        {
            get
            {
                // Unlike the cast in FixtureHandleViewModel, this yields null for Info of another
                // type instead of throwing.
                return this.Info as GroupStateInfo;
            }
        }

        /// <summary>
        /// Gets the user number of the group from the <see cref="GroupInfo"/>.
        /// </summary>
        protected override void FillUserNumber()
        {
            // UserNumber is left unchanged when either info level is missing.
            if (this.GroupInfo != null)
            {
                if (this.GroupInfo.GroupInfo != null)
                {
                    // The nested info is cast to AcwTitanEntityInformation to read its user
                    // number. Any other type throws here.
                    this.UserNumber = ((AcwTitanEntityInformation)this.GroupInfo.GroupInfo).UserNumber;
                }
            }
        }

        /// <summary>
        /// Gets or sets the master level for the group. 
        /// </summary>
        public float Level
        {
            get
            {
                return this.level;
            }
            set
            {
                if (this.level != value)
                {
                    this.level = value;
                    this.OnPropertyChanged("Level");
                }
            }
        }

        /// <summary>
        /// Gets or sets the master level for the group bar (0.0-1.0).
        /// </summary>
        public float BarLevel
        {
            get
            {
                return this.barlevel;
            }
            set
            {
                if (this.barlevel != value)
                {
                    this.barlevel = value;
                    this.OnPropertyChanged("BarLevel");
                }
            }
        }

        /// <summary>
        /// Maintains a value for the possible group master types.
        /// </summary>
        private AcwGroupMasterType masterType;

        /// <summary>
        /// Gets or sets the type of group master (see <see cref="AcwGroupMasterType"/>).
        /// </summary>
        public AcwGroupMasterType MasterType
        {
            get
            {
                return masterType;
            }
            set
            {
                if (masterType != value)
                {
                    masterType = value;
                    this.OnPropertyChanged("MasterType");
                }
            }
        }
        #region AB Masters

        /// <summary>
        /// Maintains a value for the A to B master bar level.
        /// </summary>
        private float abBarLevel = 1f;

        /// <summary>
        /// Gets or sets the 'A' or 'B' bar level.
        /// </summary>
        public float ABBarLevel
        {
            get
            {
                return this.abBarLevel;
            }
            set
            {
                if (this.abBarLevel != value)
                {
                    this.abBarLevel = value;
                    this.OnPropertyChanged("ABBarLevel");
                }
            }
        }

        #endregion
    }
}
