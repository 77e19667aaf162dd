/*
 * Abstract base for hardware-like screen controls tied to a playback handle. Settings arrive as
 * named properties through OnPropertyChanged, which copies them into fields and then tries to
 * resolve Handle from HandleController using Group, Page and Index. Once a handle and a
 * KeyProfileController are present, the caption shows the key profile's action for the control's
 * Key. Events from the handle controller, the profile controller and the handle itself re-resolve
 * the handle or refresh the caption, and UpdateKeyProfile moves that work onto the dispatcher when
 * needed.
 */
using System;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls
{

    public abstract class HardwareItem : SkinableScreenControl
    {
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Unknown property ids fall through, but UpdateHandle still runs after every change.
            switch (e.PropertyId)
            {
                case "MenuManager":
                    menuManager = (MenuManager)e.NewValue;
                    break;
                case "Key":
                    Key = (string)e.NewValue;
                    // The caption depends on Key, so it is recomputed as soon as Key changes.
                    if (KeyProfileController != null)
                    {
                        UpdateKeyProfile(KeyProfileController.GetProfileForHandle(Handle));
                    }
                    break;
                case "Group":
                    Group = (string)e.NewValue;
                    break;
                case "Index":
                    Index = (int)e.NewValue;
                    break;
                case "Page":
                    Page = (int)e.NewValue;
                    break;
                case "ProfileController":
                    KeyProfileController = e.NewValue as ProfileController;
                    break;
                case "HandleController":
                    HandleController = e.NewValue as Titan.Controllers.Handles.HandleController;
                    break;
            }

            UpdateHandle();
        }

        private void UpdateHandle()
        {
            // A handle is looked up only when both controllers are present and a group is set;
            // Handle's setter ignores the same handle being found again.
            if (this.HandleController != null && this.KeyProfileController != null && this.Group != string.Empty)
            {
                this.Handle = this.HandleController.GetHandle(this.Group, this.Page, this.Index, true);
            }
        }

        #region Public Properties

        private MenuManager menuManager;
        public MenuManager MenuManager
        {
            get { return menuManager; }
            set { menuManager = value; }
        }

        private string key = string.Empty;
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        private string group = string.Empty;
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        private int index;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        private int page;

        public int Page
        {
            get { return page; }
            set { page = value; }
        }

        private Handle handle;

        public Handle Handle
        {
            get { return handle; }
            set
            {
                if (this.handle != value)
                {
                    if (this.handle != null)
                    {
                        this.handle.KeyProfileChanged -= handle_keyProfileChanged;
                    }

                    this.handle = value;

                    if (this.handle != null)
                    {
                        this.handle.KeyProfileChanged += handle_keyProfileChanged;
                    }

                    // Handle is set here only through UpdateHandle, which already requires
                    // KeyProfileController; assigning it directly needs that controller to be set
                    // first.
                    UpdateKeyProfile(keyProfileController.GetProfileForHandle(handle));
                }
            }
        }


        private ProfileController keyProfileController;
        public ProfileController KeyProfileController
        {
            get { return keyProfileController; }
            set
            {
                if (this.keyProfileController != value)
                {
                    // The old controller is unhooked so its profile changes no longer update this
                    // control.
                    if (this.keyProfileController != null)
                    {
                        this.keyProfileController.AnyProfileChanged -= keyProfileController_AnyProfileChanged;
                    }

                    this.keyProfileController = value;

                    if (this.keyProfileController != null)
                    {
                        this.keyProfileController.AnyProfileChanged += keyProfileController_AnyProfileChanged;

                        // The caption is refreshed on attach; with no handle yet, a non-null
                        // profile blanks it.
                        UpdateKeyProfile(keyProfileController.GetProfileForHandle(Handle));
                    }
                }
            }
        }

        /// <summary>
        /// Any profile change re-reads the profile for this control's handle.
        /// </summary>
        private void keyProfileController_AnyProfileChanged(object sender, EventArgs e)
        {
            UpdateKeyProfile(KeyProfileController.GetProfileForHandle(this.Handle));
        }

        private Titan.Controllers.Handles.HandleController handleController;
        public Titan.Controllers.Handles.HandleController HandleController
        {
            get { return handleController; }
            set
            {
                if (this.handleController != value)
                {
                    if (this.handleController != null)
                    {
                        this.handleController.HandleClaimed -= HandleController_HandleClaimed;
                        this.handleController.HandleReleased -= HandleController_HandleReleased;
                        this.handleController.CurrentWorldChanged -= HandleController_CurrentWorldChanged;
                    }

                    this.handleController = value;

                    if (this.handleController != null)
                    {
                        this.handleController.HandleClaimed += HandleController_HandleClaimed;
                        this.handleController.HandleReleased += HandleController_HandleReleased;
                        this.handleController.CurrentWorldChanged += HandleController_CurrentWorldChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A world change re-resolves the handle only when this control's group exists in the
        /// controller.
        /// </summary>
        private void HandleController_CurrentWorldChanged(object sender, EventArgs<string> e)
        {
            HandleGroup group;
            if (this.HandleController.Groups.TryGetValue(this.Group, out group))
            {
                UpdateHandle();
            }
        }

        private void HandleController_HandleClaimed(object sender, Titan.Controllers.Handles.HandleEventArgs e)
        {
            HandleGroup group;
            if (this.HandleController.Groups.TryGetValue(this.Group, out group))
            {
                // Only a claim for this control's group, page and index triggers a lookup, so
                // claims for other handles are ignored.
                if (group.Contains(e.Handle) && group.GetHandlePageIndex(e.Handle) == this.Page && e.Handle?.Index == this.Index)
                {
                    UpdateHandle();
                }
            }
        }


        private void HandleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            HandleGroup group;
            if (this.HandleController.Groups.TryGetValue(this.Group, out group))
            {
                // Releases use the same group, page and index test as claims.
                if (group.Contains(e.Handle) && group.GetHandlePageIndex(e.Handle) == this.Page && e.Handle?.Index == this.Index)
                {
                    UpdateHandle();
                }
            }
        }

        #endregion

        #region Overrides

        public override MenuCaption MenuCaption
        {
            get
            {
                return base.MenuCaption;
            }
            set
            {
                // While a handle is bound the caption comes from the key profile, so outside
                // MenuCaption assignments are dropped.
                if (this.Handle == null)
                {
                    base.MenuCaption = value;
                }
            }
        }


        #endregion


        private void UpdateKeyProfile(KeyProfile keyProfile)
        {
            // Off-thread calls queue the same method with the same profile on the dispatcher.
            if (Dispatcher.CheckAccess())
            {
                if (keyProfile == null)
                {
                    // A null profile leaves the caption as it is.
                    return;
                }

                if (this.Handle == null)
                {
                    this.Caption = string.Empty;
                }
                else
                {
                    // Only these three keys set a caption; e.g. Key "PlaybackFlash" shows the
                    // description of the Flash action for the handle's name, and any other key
                    // leaves the caption unchanged.
                    switch (this.Key)
                    {
                        case "PlaybackSelect":
                            this.Caption = General.Utilities.StringEnum.GetDescription(keyProfile.GetKeyAction(this.Handle.HandleName, Titan.Controllers.KeyType.Swop));
                            break;
                        case "PlaybackFlash":
                            this.Caption = General.Utilities.StringEnum.GetDescription(keyProfile.GetKeyAction(this.Handle.HandleName, Titan.Controllers.KeyType.Flash));
                            break;
                        case "PlaybackBlack":
                            this.Caption = General.Utilities.StringEnum.GetDescription(keyProfile.GetKeyAction(this.Handle.HandleName, Titan.Controllers.KeyType.Black));
                            break;
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<KeyProfile>(UpdateKeyProfile), keyProfile);
            }
        }

        private void handle_keyProfileChanged(object sender, EventArgs e)
        {
            UpdateKeyProfile(keyProfileController.GetProfileForHandle(handle));
        }
    }
}
