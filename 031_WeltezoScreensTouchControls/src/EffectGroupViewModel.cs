using System;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;


namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// A View Model for displaying an Effect Group (including method and colour)
	/// </summary>
	public class EffectGroupViewModel : ViewModelBase
    {
        #region Fields

        private GroupStateInfo groupInfo;

	    private string name = String.Empty;

	    /// <summary>
	    /// Shared by every instance. Until SetGroupController is called, setting GroupId only
	    /// yields the name "Group".
	    /// </summary>
	    private static GroupController GroupControllerReference;

        private int groupId;
        #endregion Fields

        public static void SetGroupController(GroupController groupController)
        {
            GroupControllerReference = groupController;
        }

        /// <summary>
        /// Gets or sets the group info associated with the view model and
        /// updates the group name when it changes.
        /// </summary>
        public GroupStateInfo GroupInfo
        {
            get
            {
                return groupInfo;
            }
            set
            {
                if (value != this.groupInfo)
                {
                    this.groupInfo = value;
                    this.OnGroupInfoUpdated();
                }
            }
        }

        /// <summary>
        /// Called when the group info is updated to set the 
        /// group name.
        /// </summary>
        private void OnGroupInfoUpdated()
        {
            // No info gives an empty name. Info without inner group details gives "Group".
            if (this.GroupInfo != null)
            {
                if (this.groupInfo != null && this.groupInfo.GroupInfo != null)
                {
                    // Example: UserNumber 3 and Legend "Wash" give "3 : Wash".
                    this.Name = string.Format("{0} : {1}", groupInfo.GroupInfo.UserNumber.ToString(), groupInfo.GroupInfo.Legend);
                }
                else
                {
                    this.Name = "Group";
                }
            }
            else
            {
                this.Name = String.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the group name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Null is stored as empty, so Name is never null. A notification is raised only on
                // a real change.
                if (value == null)
                {
                    value = String.Empty;
                }
                if (value != name)
                {
                    name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public int GroupId
        {
            get
            {
                return groupId;
            }
            set
            {
                // The lookup runs on every assignment, even for the same id, but GroupInfo only
                // reacts when a different object comes back.
                this.groupId = value;

                if (GroupControllerReference != null)
                {
                    this.GroupInfo = GroupControllerReference.GetGroupInfoFromTitanId(groupId);
                }
                else
                {
                    this.Name = "Group";
                }
            }
        }
            
    }
}
