/*
 * Abstract base for an item on a surface view, driven by a handle and the state record the handle
 * exposes. Setting ItemHandle moves the selection-changed subscription to the new handle and sets
 * ItemInfo from it, which in turn moves the update subscription and calls the subclass's
 * OnInfoUpdated. Both events may arrive on any thread; each handler runs its work at once on the
 * dispatcher captured in the constructor, or queues it there otherwise. Selection and highlight
 * are read from the handle under the SynergySettingsSelection key.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.Acw.Ai;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public abstract class SynergySettingsSurfaceItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor, so an item must be created on the thread whose dispatcher
        /// should run its updates.
        /// </summary>
        protected readonly Dispatcher Dispatcher;

        private TitanSurfaceItemType itemType;
        public TitanSurfaceItemType ItemType
        {
            get
            {
                return itemType;
            }
            set
            {
                if (itemType != value)
                {
                    itemType = value;
                    OnPropertyChanged("ItemType");
                }
            }
        }

        private Handle itemHandle;
        public Handle ItemHandle
        {
            get
            {
                return itemHandle;
            }
            set
            {
                if (itemHandle != value)
                {
                    // Detaching from the old handle first stops a replaced handle from still
                    // driving this item's selection.
                    if (itemHandle != null)
                    {
                        itemHandle.SelectedChanged -= ItemHandle_SelectedChanged;
                    }

                    itemHandle = value;

                    if (itemHandle != null)
                    {
                        itemHandle.SelectedChanged += ItemHandle_SelectedChanged;
                        // ItemHandle raises no change notice of its own; the handle's Info flows
                        // on through ItemInfo, and a null handle clears it.
                        ItemInfo = itemHandle.Info;
                    }
                    else
                    {
                        ItemInfo = null;
                    }
                }

            }
        }

        private void ItemHandle_SelectedChanged(object sender, EventArgs e)
        {
            // On the dispatcher thread the update runs at once; from any other thread it is
            // queued, so it happens later and asynchronously.
            if (Dispatcher.CheckAccess())
            {
                UpdateSelectionState();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(UpdateSelectionState));
            }
        }

        private StateInfo itemInfo;
        public StateInfo ItemInfo
        {
            get
            {
                return itemInfo;
            }
            set
            {
                if (itemInfo != value)
                {
                    if (itemInfo != null)
                    {
                        itemInfo.Updated -= ItemInfo_Updated;
                    }

                    itemInfo = value;

                    if (itemInfo != null)
                    {
                        itemInfo.Updated += ItemInfo_Updated;
                    }

                    // Called on every real change, including to null, so OnInfoUpdated in a
                    // subclass must cope with missing info.
                    OnInfoUpdated();
                }
            }
        }

        private void ItemInfo_Updated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnInfoUpdated();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(OnInfoUpdated));
            }
        }

        /// <summary>
        /// Subclasses fill the item's properties from the current info here; it is called both when
        /// ItemInfo is replaced and when the record raises Updated.
        /// </summary>
        protected abstract void OnInfoUpdated();

        /// <summary>
        /// Id raises no change notice, so bound views do not refresh when it alone changes.
        /// </summary>
        private int id;
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                }
            }
        }

        private string name = string.Empty;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }


        /// <summary>
        /// Mid grey until a subclass assigns a colour from its info.
        /// </summary>
        private Color colour = Color.FromRgb(0x88, 0x88, 0x88);
        public Color Colour
        {
            get
            {
                return colour;
            }
            set
            {
                if (colour != value)
                {
                    colour = value;
                    OnPropertyChanged("Colour");
                }
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool isHighlighted;
        public bool IsHighlighted
        {
            get
            {
                return isHighlighted;
            }
            set
            {
                if (isHighlighted != value)
                {
                    isHighlighted = value;
                    OnPropertyChanged("IsHighlighted");
                }
            }
        }

        protected SynergySettingsSurfaceItemViewModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void OnDispose()
        {
            if (ItemHandle != null)
            {
                // keep the selection in synch
                ItemHandle.SetSelected("SynergySettingsSelection", false);
                // Clearing the handle also detaches both event handlers and sets ItemInfo to null,
                // which calls OnInfoUpdated once more.
                ItemHandle = null;
            }

            base.OnDispose();
        }

        /// <summary>
        /// Virtual, so subclasses may add to it; it reads selection under the same key that
        /// OnDispose clears, and without a handle both flags fall back to false.
        /// </summary>
        public virtual void UpdateSelectionState()
        {
            if (ItemHandle != null)
            {
                IsSelected = ItemHandle.GetSelected("SynergySettingsSelection");
                IsHighlighted = ItemHandle.Highlighted;
            }
            else
            {
                IsSelected = false;
                IsHighlighted = false;
            }
        }
    }
}
