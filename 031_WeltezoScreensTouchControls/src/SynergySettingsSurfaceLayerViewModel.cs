/*
 * Turns a fixture handle's state into a surface layer entry: its fixture id, description, halo
 * colour, owning surface id and speed source, both as an enum value and as display text. The base
 * class calls OnInfoUpdated whenever the handle or its record changes, and selection state is
 * refreshed at the end of each call.
 */
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using System;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls
{
    public class SynergySettingsSurfaceLayerViewModel : SynergySettingsSurfaceItemViewModel
    {
        /// <summary>
        /// A plain field with no change notice, set from the layer's surface key on each info
        /// update.
        /// </summary>
        public int SurfaceId;

        private TitanSurfaceLayerSpeedSource speedSource;
        public TitanSurfaceLayerSpeedSource SpeedSource
        {
            get
            {
                return this.speedSource;
            }
            set
            {
                if (speedSource != value)
                {
                    this.speedSource = value;
                    OnPropertyChanged("SpeedSource");
                }
            }
        }

        private string speedSourceString = "None";
        public string SpeedSourceString
        {
            get
            {
                return this.speedSourceString;
            }
            set
            {
                if (speedSourceString != value)
                {
                    this.speedSourceString = value;
                    OnPropertyChanged("SpeedSourceString");
                }
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Null when the handle is not a FixtureHandle; LayerInfo is then null and OnInfoUpdated
        /// leaves the previous values in place.
        /// </summary>
        public FixtureHandle LayerHandle => ItemHandle as FixtureHandle;

        public FixtureStateInfo LayerInfo => LayerHandle?.Info;

        protected override void OnInfoUpdated()
        {
            if (LayerInfo != null)
            {
                Id = LayerInfo.FixtureId;
                ItemType = TitanSurfaceItemType.Layer;
                Name = LayerHandle.GetDescription(true);
                Colour = LayerInfo.FixtureInfo.Halo.ToWpfColour();

                SurfaceId = LayerInfo.SurfaceLayerKey.SurfaceId;

                switch(LayerInfo.FixtureInfo.SpeedSource.Type)
                {
                    // Enum arithmetic offsets from the first master of each kind: a rate master at
                    // index 2 gives the value two past Rate1, a BPM master at index 0 gives BPM1;
                    // any other type maps to None.
                    case AcwMasterType.RateMaster: this.SpeedSource = TitanSurfaceLayerSpeedSource.Rate1 + LayerInfo.FixtureInfo.SpeedSource.Index; break;
                    case AcwMasterType.BPMMaster: this.SpeedSource = TitanSurfaceLayerSpeedSource.BPM1 + LayerInfo.FixtureInfo.SpeedSource.Index; break;
                    default: this.SpeedSource = TitanSurfaceLayerSpeedSource.None; break;
                }

                if(LayerInfo.FixtureInfo.SpeedSource.Type == AcwMasterType.Auto)
                {
                    this.SpeedSourceString = LayerInfo.FixtureInfo.SpeedSource.Type.ToString();
                }
                else
                {
                    // Index is zero-based, so a rate master at index 2 reads "Rate 3 Master";
                    // every type other than Auto and RateMaster takes the BPM wording.
                    this.SpeedSourceString = string.Format("{0} {1} Master", LayerInfo.FixtureInfo.SpeedSource.Type == AcwMasterType.RateMaster ? "Rate" : "BPM", LayerInfo.FixtureInfo.SpeedSource.Index + 1);
                }
            }

            // Runs even without layer info, so selection and highlight still follow the handle.
            UpdateSelectionState();
        }
    }
}
