/*
 * Abstract base for cue property view models that turns a cue's palette id into a palette name and
 * icon and makes subclasses rebuild DisplayValue when either changes. The chain runs PaletteId,
 * UpdatePalette, PaletteIconId, PaletteIconInfo, and then a queued OnPaletteIconUpdated that sets
 * IconSource and refreshes the name and text. Palette and icon lookups use two static controller
 * references shared by all instances, and icon work is queued on the dispatcher of the thread that
 * created the model.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    public abstract class CuePropertyViewModelBase : General.WpfControlLibrary.ViewModelBase
    {
        /// <summary>
        /// The units argument is not kept here, and the model must be created on the UI thread
        /// because that thread's dispatcher is captured for later icon refreshes.
        /// </summary>
        public CuePropertyViewModelBase(string units)
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        virtual public void SetInfo(PlaybackCuePropertyInformationBase Info)
        {
            PaletteId = Info.PaletteId;
        }

        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// The palette controller must be set before any non-zero PaletteId is assigned, because
        /// UpdatePalette calls it directly.
        /// </summary>
        public static PaletteController PalettesControllerReference { get; set; }
        public static IconController IconControllerReference { get; set; } 

        private string displayValue = string.Empty;
        public string DisplayValue
        {
            get { return displayValue; }
            set
            {
                displayValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        #region Palette

        private bool showPalette = false;
        /// <summary>
        /// Indicates if we should show the Palette Info
        /// </summary>
        public bool ShowPalette
        {
            get { return showPalette; }
            set
            {
                // The text is rebuilt before the notification, so listeners already see the new
                // DisplayValue.
                if (showPalette != value)
                {
                    showPalette = value;
                    UpdateDisplayValue();
                    OnPropertyChanged("ShowPalette");
                }
            }
        }

        private int paletteId;
        public int PaletteId
        {
            get { return paletteId; }
            set
            {
                // An unchanged id does nothing, so sending the same id again does not refresh the
                // name or icon.
                if (paletteId != value)
                {
                    paletteId = value;
                    // Zero means no palette: the name and icon are cleared without asking the
                    // controller.
                    if (value != 0)
                    {
                        UpdatePalette();
                    }
                    else
                    {
                        PaletteName = string.Empty;
                        PaletteIconId = 0;
                    }
                }
            }
        }

        private void UpdatePalette()
        {
            var paletteHandle = PalettesControllerReference.GetAssigedPaletteHandle(PaletteId);
            if (paletteHandle != null)
            {
                var info = paletteHandle.Info;
                if (info != null)
                {
                    PaletteIconId = info.Icon;
                    
                    // When an icon is available the name is blanked so only the icon appears; a
                    // palette with an empty name falls back to its user number, e.g. user number 3
                    // gives "Palette 3".
                    if (IconSource == null)
                    {
                        PaletteName = string.IsNullOrEmpty(info.PaletteInfo.Name) ? $"Palette {info.PaletteInfo.UserNumber}" : info.PaletteInfo.Name;
                    }
                    else
                    {
                        PaletteName = string.Empty;
                    }
                }
                else
                {
                    PaletteName = string.Empty;
                    PaletteIconId = 0;
                }
            }
            else
            {

                PaletteName = string.Empty;
                PaletteIconId = 0;
            }
        }

        private string paletteName = string.Empty;
        public string PaletteName
        {
            get { return paletteName; }
            set
            {
                // No change notification is raised; the name reaches the UI only through the next
                // UpdateDisplayValue.
                paletteName = value;
            }
        }


        private int paletteIconId = 0;
        protected int PaletteIconId
        {
            get { return paletteIconId; }
            set
            {
                if (paletteIconId != value)
                {
                    paletteIconId = value;
                    // Ids of zero or below, a missing icon controller, or icon info of another
                    // type (the as cast gives null) all leave PaletteIconInfo null.
                    if (paletteIconId > 0 && IconControllerReference != null)
                    {
                        PaletteIconInfo = IconControllerReference.GetIconInfo(paletteIconId) as WpfIconStateInfo;
                    }
                    else
                    {
                        PaletteIconInfo = null;
                    }

                }
            }
        }

        private WpfIconStateInfo paletteIconInfo;
        protected WpfIconStateInfo PaletteIconInfo
        {
            get { return paletteIconInfo; }
            set
            {
                if (paletteIconInfo != value)
                {
                    // The old info is unhooked before the swap so its later updates no longer
                    // reach this model.
                    if (paletteIconInfo != null)
                    {
                        paletteIconInfo.Updated -= OnPaletteIconUpdated;
                    }

                    paletteIconInfo = value;

                    if (paletteIconInfo != null)
                    {
                        paletteIconInfo.Updated += OnPaletteIconUpdated;
                    }
                    else 
                    { 
                        IconSource = null;
                    }

                    // The refresh is queued even when the new value is null, so IconSource, the
                    // name and the text are recomputed after the setter returns.
                    Dispatcher.BeginInvoke(new VoidHandler(OnPaletteIconUpdated));
                }
            }
        }

        /// <summary>
        /// The handler does not touch state itself; it queues the parameterless overload on the
        /// captured dispatcher.
        /// </summary>
        private void OnPaletteIconUpdated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new VoidHandler(OnPaletteIconUpdated));
        }

        /// <summary>
        /// Invoke this method to update the UI for an updated palette icon
        /// </summary>
        protected virtual void OnPaletteIconUpdated()
        {
            Dispatcher.CheckAccess();
            if (PaletteIconInfo != null && PaletteIconInfo.IconData != null)
            {
                IconSource = paletteIconInfo.IconData.ImageSource;
            }
            else
            {
                IconSource = null;
            }

            // UpdatePalette runs again so the name reflects whether an icon is now shown; it sets
            // the same icon id, so the icon info is not replaced again.
            UpdatePalette();
            UpdateDisplayValue();
        }



        private ImageSource iconSource = null;
        public ImageSource IconSource
        {
            get { return iconSource; }
            set
            {
                if (iconSource != value)
                {
                    iconSource = value;
                    UpdateDisplayValue();
                    OnPropertyChanged("IconSource");
                }
            }
        }



        abstract protected void UpdateDisplayValue();

        #endregion


        protected override void OnDispose()
        {
            base.OnDispose();

            // Unhooking stops the icon info from calling into a disposed model.
            if (paletteIconInfo != null)
            {
                paletteIconInfo.Updated -= OnPaletteIconUpdated;
            }
            paletteIconInfo = null;
        }


    }

}
