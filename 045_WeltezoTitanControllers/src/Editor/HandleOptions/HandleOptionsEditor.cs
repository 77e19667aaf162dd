/*
 * Edits the options that every selected handle has: its paging lock state and its key profile.
 * Property changes and key profile changes on each selected handle queue a new filtering pass on
 * updateQueue. That pass runs under handleUpdateLock, which the lock-state handler and
 * SetHandleProfile also take. Values are loaded from ContextHandle, and any handle whose lock
 * state or profile legend differs from them marks that property as clashing.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using System.Threading;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    [MenuProvider(ProviderName)]
    public class HandleOptionsEditor : BaseOptionsEditor<Handle, StateInfo>
    {
        private const string ProviderName = "HandleOptions.Handles";

        protected ProfileController Profiles { get; set; }

        protected override string Name { get { return ProviderName; } }

        #region Fields

        /// <summary>
        /// Shared by the queued filtering pass, LockState_ValueChanged and SetHandleProfile, so a
        /// filter pass does not interleave with a lock or profile write.
        /// </summary>
        private readonly object handleUpdateLock;

        [MenuProperty("LockState", MenuAPIVisibility.None)]
        private readonly MenuProperty<HandleGroup.LockStates> lockStateProperty = new MenuProperty<HandleGroup.LockStates>(HandleGroup.LockStates.Unlocked)
                                                                                     {
                                                                                         DisplayName = "Handle Paging",
                                                                                     };

        [MenuProperty("ProfileName", MenuAPIVisibility.None)]
        private readonly MenuProperty<string> profileNameProperty = new MenuProperty<string>("Global")
        {
            DisplayName = "Key Profile"
        };

        #endregion

        #region Constructors

        public HandleOptionsEditor(ProfileController profileController, HandleController handleController)
            : base(handleController)
        {
            handleUpdateLock = new object();
            Profiles = profileController;

            RegisterInterfaces();
        }

        /// <summary>
        /// A null selection subscribes to nothing.
        /// </summary>
        protected override void AttachUpdateEvents()
        {
            if (AllSelectedHandles != null)
            {
                foreach (Handle h in AllSelectedHandles)
                {
                    h.PropertyChanged += Handle_PropertyChanged;
                    h.KeyProfileChanged += Handle_KeyProfileChanged;
                }
            }
        }

        /// <summary>
        /// Removes every subscription only if it sees the same AllSelectedHandles that
        /// AttachUpdateEvents saw.
        /// </summary>
        protected override void DetachUpdateEvents()
        {
            if (AllSelectedHandles != null)
            {
                foreach (Handle h in AllSelectedHandles)
                {
                    h.PropertyChanged -= Handle_PropertyChanged;
                    h.KeyProfileChanged -= Handle_KeyProfileChanged;
                }
            }
        }

        protected override void QueueFilterOptions()
        {
            // With updateQueue null, nothing is queued.
            updateQueue?.UniqueInvoke(0, new Action(
                delegate
                {
                    lock (handleUpdateLock)
                    {
                        FilterOptionsForSelection(AllSelectedHandles, true);
                    }
                    // The 50 ms pause comes after the lock is released, so it delays the queue
                    // worker, not the editing handlers.
                    Thread.Sleep(50);
                }));
        }

        /// <summary>
        /// Both handle events lead to the same filtering pass; their event arguments are not used.
        /// </summary>
        private void Handle_PropertyChanged(object sender, HandlePropertyChangedEventArgs e)
        {
            QueueFilterOptions();
        }

        private void Handle_KeyProfileChanged(object sender, EventArgs e)
        {
            QueueFilterOptions();
        }

        #endregion

        protected override void FillFilteredHandles()
        {
            // Every selected handle is kept, because these options apply to every handle type.
            this.FilteredHandles = this.AllSelectedHandles;
        }

        #region Unlinked Options
        /// <summary>
        /// Collects all options that the edited handles do no share
        /// </summary>
        public override void FilterUnlinkedOptions()
        {
            foreach(Handle handle in FilteredHandles)
            {
                // LockState already holds ContextHandle's value, so any handle that differs marks
                // the property as clashing.
                if(handle.LockState != this.LockState)
                {
                    propertiesInValueClash.Add(lockStateProperty.Id);
                }
                if (Profiles.GetProfileLegend(Profiles.GetHandleProfileId(handle)) != this.ProfileName)
                {
                    propertiesInValueClash.Add(profileNameProperty.Id);
                }
            }
        }

        protected override void FillUnlinkedOptions()
        {
            // Written with Owner credentials, so LockState_ValueChanged does not treat it as a
            // user edit.
            this.lockStateProperty.SetValue(this.ContextHandle.LockState, MenuPropertyAuthorCredentials.Owner);
            // ProfileName has no change handler; profile changes go only through SetHandleProfile.
            this.ProfileName = Profiles.GetProfileLegend(Profiles.GetHandleProfileId(ContextHandle));
        }

        public HandleGroup.LockStates LockState
        {
            get { return lockStateProperty.Value; }
            set { lockStateProperty.Value = value; }
        }

        [MenuPropertyChanged("LockState", "Set Handle Lock")]
        protected void LockState_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                lock (handleUpdateLock)
                {
                    // Handles.SetLockState receives only the new state and no handle list.
                    this.Handles.SetLockState(LockState);
                    this.lockStateProperty.MixedValues = false;
                }
            }
        }

        public string ProfileName
        {
            get { return profileNameProperty.Value; }
            set { profileNameProperty.Value = value; }
        }

        [MenuAction("SetHandleProfile", "Set Handle Profile", false, MenuAPIVisibility.None)]
        public void SetHandleProfile(int profileId)
        {
            lock (handleUpdateLock)
            {
                foreach (var h in AllSelectedHandles)
                {
                    this.Profiles.AssignHandleProfile(h, profileId);
                }

                // The flag is cleared because every selected handle now has the same profile.
                this.profileNameProperty.MixedValues = false;
            }
        }
        #endregion
    }
}
