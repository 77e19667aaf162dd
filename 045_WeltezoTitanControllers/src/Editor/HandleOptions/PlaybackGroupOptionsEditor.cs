namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.PlaybackGroups;
    using Weltezo.Menus;
    using Weltezo.Menus.Property;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using System;
    using System.Linq;

    /// <summary>
    /// Options Editor for <see cref="PlaybackGroupHandle"/>
    /// </summary>
    [MenuProvider(ProviderName)]
    public class PlaybackGroupOptionsEditor : BaseOptionsEditor<PlaybackGroupHandle, PlaybackGroupStateInfo>
    {
        /// <summary>
        /// This is used both by the MenuProvider attribute and by Name, so the two always agree.
        /// </summary>
        private const string ProviderName = "HandleOptions.PlaybackGroups";
        /// <summary>
        /// Gets or sets the <see cref="PlaybackGroupController"/>
        /// </summary>
        protected PlaybackGroupController PlaybackGroups { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="PlaybackController"/>
        /// </summary>
        protected PlaybackController Playbacks { get; private set; }

        #region MenuProvider Properties

        /// <summary>
        /// Gets the name of the <see cref="IMenuProvider"/>
        /// </summary>
        protected override string Name
        {
            get
            {
                return ProviderName;
            }
        }

        #region Mutually Exclusive
        /// <summary>
        /// The PropertyId of the Mutual Exclusive Parameter
        /// </summary>
        public const string MutuallyExclusivePropertyId = "HandleOptions.PlaybackGroups.MutuallyExclusive";

        /// <summary>
        /// Stores the <see cref="MenuProperty{T}"/> for <see cref="MutuallyExclusive"/>
        /// </summary>
        [MenuProperty("MutuallyExclusive", false)]
        private readonly MenuProperty<bool> mutuallyExclusiveProperty = new(true)
        {
            DisplayName = "Mutually Exclusive"
        };
        #endregion

        #region Kill Point
        /// <summary>
        /// The PropertyId of the Kill Point Parameter
        /// </summary>
        public const string KillPointPropertyId = "HandleOptions.PlaybackGroups.KillPoint";

        /// <summary>
        /// Stores the <see cref="MenuProperty{T}"/> for <see cref="KillPoint"/>
        /// </summary>
        [MenuProperty("KillPoint", false)]
        private readonly MenuProperty<AcwPlaybackGroupKillPoint> killPointProperty = new(AcwPlaybackGroupKillPoint.Level)
        {
            DisplayName = "Kill Point"
        };
        #endregion


        #region Kill Action
        /// <summary>
        /// The PropertyId of the Kill Action Parameter
        /// </summary>
        public const string KillActionPropertyId = "HandleOptions.PlaybackGroups.KillAction";

        /// <summary>
        /// Stores the <see cref="MenuProperty{T}"/> for <see cref="KillAction"/>
        /// </summary>
        [MenuProperty("KillAction", false)]
        private readonly MenuProperty<AcwReleaseOverride> killActionProperty = new(AcwReleaseOverride.None)
        {
            DisplayName = "Kill Action"
        };
        #endregion

        #region ReleaseMaskLocal

        /// <summary>
        /// The PropertyId of the ReleaseMaskLocal Parameter
        /// </summary>
        public const string ReleaseMaskLocalPropertyId = "HandleOptions.PlaybackGroups.ReleaseMaskLocal";

        /// <summary>
        /// Stores the <see cref="MenuProperty{T}"/> for <see cref="ReleaseMaskLocal"/>
        /// </summary>
        [MenuProperty("ReleaseMaskLocal", false)]
        private readonly MenuProperty<bool> releaseMaskLocalProperty = new(true);

        /// <summary>
        /// Stores the <see cref="MenuProperty{T}"/> for <see cref="ReleaseMask"/>
        /// </summary>
        [MenuProperty("ReleaseMaskText", false)]
        private readonly MenuProperty<string> releaseMaskTextProperty = new(string.Empty)
        {
            DisplayName = "Release Mask",
            MixedValuesHidesMenuItemHighlight = false
        };
        #endregion

        #region ReleaseTime

        /// <summary>
        /// The PropertyId of the Release Time Parameter
        /// </summary>
        public const string ReleaseTimePropertyId = "HandleOptions.PlaybackGroups.ReleaseTime";

        /// <summary>
        /// Stores the <see cref="MenuProperty{T}"/> for <see cref="ReleaseTime"/>
        /// </summary>
        [MenuProperty("ReleaseTime", false)]
        private readonly MenuProperty<AcwTimeSpan> releaseTimeProperty = new(AcwTimeSpan.Global)
        {
            DefaultValue = (AcwTimeSpan)AcwTimeUsage.InheritFromSystemSettings,
            DisplayName = "Release Time"
        };
        #endregion

        #endregion

        #region Options

        /// <summary>
        /// Gets or sets the <see cref="IpcgbesMask"/> for <see cref="ReleaseMask"/>
        /// </summary>
        protected IpcgbesMask ReleaseMask { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackGroupOptionsEditor"/> class.
        /// </summary>
        /// <param name="playbackGroupController">A <see cref="PlaybackGroupController"/></param>
        /// <param name="playbackController">A <see cref="PlaybackController"/></param>
        /// <param name="handleController">A <see cref="Handles.HandleController"/></param>
        /// <param name="maskController">A <see cref="MaskController"/></param>
        public PlaybackGroupOptionsEditor(
            PlaybackGroupController playbackGroupController,
            PlaybackController playbackController,
            Titan.Controllers.Handles.HandleController handleController,
            MaskController maskController)
            : base(handleController)
        {
            this.PlaybackGroups = playbackGroupController;
            this.Playbacks = playbackController;

            // Registered with binary selection mode. FillUnlinkedOptions and SaveReleaseMask both
            // read this mask, so it is created in the constructor.
            this.ReleaseMask = maskController.RegisterMask("ReleasePlaybackGroup", IpcgbesMask.MaskSelectionModes.Binary);
            RegisterInterfaces();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Fills <see cref="BaseOptionsEditor{THandle, ItemInfo}.FilteredHandles"/>
        /// </summary>
        protected override void FillFilteredHandles()
        {
            // Keeps only the PlaybackGroupHandle instances from the selection. The writes go to
            // FilteredItems, and every comparison uses it as well.
            FilteredHandles = this.GetHandlesOfType<PlaybackGroupHandle>(AllSelectedHandles);
        }

        /// <summary>
        /// Fill options NOT linked to properties of playbacks
        /// </summary>
        protected override void FillUnlinkedOptions()
        {
            // The mask is loaded from the context first because the text below is formatted from
            // ReleaseMask's state.
            ReleaseMask.SetAttributeMask(ContextInfo.ReleaseMask, MenuPropertyAuthorCredentials.Owner);
            // A local mask shows its formatted attributes. Otherwise the text names the playback
            // as the source of the mask.
            if (ContextInfo.ReleaseMaskLocal)
            {
                releaseMaskTextProperty.SetValue(
                    IpcgbesMask.FormatAttributeMaskToText(ReleaseMask.SelectionMode, ReleaseMask.AttributeMaskState, false),
                    MenuPropertyAuthorCredentials.Owner);
            }
            else
            {
                // The same literal is written for every non-local selection, so the text does not
                // reflect the mask value in that case.
                releaseMaskTextProperty.SetValue("Playback", MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// Filters all Unlinked Options.
        /// </summary>
        /// <remarks>
        /// This will add items to PropertiesInValueClash if there is a Value mismatch anywhere in the collection
        /// </remarks>
        public override void FilterUnlinkedOptions()
        {
            // The mask text clashes when the groups disagree on ReleaseMaskLocal, or when a group
            // uses a local mask that differs from the context's. Masks are not compared when both
            // sides are non-local, because the text then reads "Playback" regardless of the mask.
            if (FilteredItems.Any(playbackGroup => 
                (playbackGroup.ReleaseMaskLocal ^ ContextInfo.ReleaseMaskLocal) || 
                (playbackGroup.ReleaseMaskLocal && !(playbackGroup.ReleaseMask == ContextInfo.ReleaseMask))))
            {
                this.propertiesInValueClash.Add(releaseMaskTextProperty.Id);
            }
        }

        #endregion

        #region Mutually Exclusive

        /// <summary>
        /// Gets or sets whether the Playback Group is mutually exclusive
        /// </summary>
        public bool MutuallyExclusive
        {
            get
            {
                return mutuallyExclusiveProperty.Value;
            }

            set
            {
                mutuallyExclusiveProperty.Value = value;
            }
        }

        /// <summary>
        /// Skips null args and changes authored by Owner, so values loaded by the editor itself,
        /// such as those set in FillUnlinkedOptions, are not written back to the playback groups.
        /// Only changes from another author queue a write.
        /// </summary>
        [MenuPropertyChanged(
            nameof(MutuallyExclusive),
            "Set Playback Group Mutual Exclusivity")]
        protected void MutuallyExclusive_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args is not null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                this.SetPlaybackGroupProperty("MutuallyExclusive", this.mutuallyExclusiveProperty);
            }
        }
        #endregion

        #region Kill Point
        /// <summary>
        /// Gets or sets the Kill Point of the Playback
        /// </summary>
        public AcwPlaybackGroupKillPoint KillPoint
        {
            get
            {
                return killPointProperty.Value;
            }

            set
            {
                killPointProperty.Value = value;
            }
        }

        /// <summary>
        /// Same rule as MutuallyExclusive_ValueChanged: only a non-Owner change writes the kill
        /// point to the groups.
        /// </summary>
        [MenuPropertyChanged(
            nameof(KillPoint),
            "Set Playback Group Kill Point")]
        protected void KillPoint_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args is not null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                this.SetPlaybackGroupProperty("KillPoint", this.killPointProperty);
            }
        }
        #endregion

        #region Kill Action
        /// <summary>
        /// Gets or sets the Kill Action of the Playback
        /// </summary>
        public AcwReleaseOverride KillAction
        {
            get
            {
                return killActionProperty.Value;
            }

            set
            {
                killActionProperty.Value = value;
            }
        }

        /// <summary>
        /// Same rule: only a non-Owner change writes the kill action to the groups.
        /// </summary>
        [MenuPropertyChanged(
            nameof(KillAction),
            "Set Playback Group Kill Action")]
        protected void KillAction_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args is not null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                this.SetPlaybackGroupProperty("KillAction", this.killActionProperty);
            }
        }
        #endregion

        #region ReleaseMaskLocal

        /// <summary>
        /// Gets or sets the ReleaseMaskLocal
        /// </summary>
        public bool ReleaseMaskLocal
        {
            get
            {
                return releaseMaskLocalProperty.Value;
            }

            set
            {
                releaseMaskLocalProperty.Value = value;
            }
        }

        [MenuPropertyChanged(
            nameof(ReleaseMaskLocal),
            "Set Playback Group Release Mask")]
        protected void ReleaseMaskLocal_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // A change to the local flag saves through SaveReleaseMask, so the flag and the mask
            // are always written together.
            if (args is not null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                SaveReleaseMask();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="releaseMaskTextProperty"/> Value.
        /// </summary>
        public string ReleaseMaskText
        {
            get
            {
                return this.releaseMaskTextProperty.Value;
            }

            set
            {
                this.releaseMaskTextProperty.Value = value;
            }
        }

        #endregion

        #region Release Time


        /// <summary>
        /// Gets or sets the Release Time of the Playback
        /// </summary>
        public AcwTimeSpan ReleaseTime
        {
            get
            {
                return releaseTimeProperty.Value;
            }

            set
            {
                releaseTimeProperty.Value = value;
            }
        }

        [MenuPropertyChanged(
            nameof(ReleaseTime),
            "Set Playback Group Release Time")]
        protected void ReleaseTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Same rule: only a non-Owner change writes the release time to the groups.
            if (args is not null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                this.SetPlaybackGroupProperty("ReleaseTime", this.releaseTimeProperty);
            }
        }
        #endregion

        /// <summary>
        /// Writes one property to every filtered playback group inside a single queued action, all
        /// under the token that QueueAction supplies. The propertyId string is cast to
        /// PlaybackGroupProperties, so it must be a property name ("KillPoint"), not one of the
        /// longer PropertyId constants.
        /// </summary>
        private void SetPlaybackGroupProperty(string propertyId, MenuProperty property)
        {
            // property.Value is read when the action runs, not when it is queued, so a later
            // change made before execution is the value written.
            QueueAction(token => 
            {
                foreach (var playbackGroup in this.FilteredItems)
                {
                    this.PlaybackGroups.PlaybackGroups.SetPlaybackGroupPropertyValue(
                        token,
                        playbackGroup.TitanId,
                        new TitanProperty<PlaybackGroupProperties>((PlaybackGroupProperties)propertyId, property.Value));
                }

                // Cleared only after every group has been written, since all of them now hold the
                // same value. An empty selection still clears the flag.
                property.MixedValues = false;
            });
        }

        /// <summary>
        /// Save Release Mask
        /// </summary>
        [MenuAction("SaveReleaseMask")]
        public void SaveReleaseMask()
        {
            // The token is created when this method is called, not when the queued action runs.
            // Every write in the batch shares it.
            var token = PlaybackGroups.Session.CreateScriptToken("Set Playback Group Release Mask");
            QueueAction(() =>
            {
                // Both the local flag and the mask are written for each group. The mask value is
                // written even when ReleaseMaskLocal is false.
                foreach (PlaybackGroupStateInfo playbackGroup in this.FilteredItems)
                {
                    this.PlaybackGroups.PlaybackGroups.SetPlaybackGroupPropertyValue(
                        token,
                        playbackGroup.TitanId,
                        new TitanProperty<PlaybackGroupProperties>(
                            (PlaybackGroupProperties)"ReleaseMaskLocal",
                            ReleaseMaskLocal));
                    this.PlaybackGroups.PlaybackGroups.SetPlaybackGroupPropertyValue(
                        token,
                        playbackGroup.TitanId,
                        new TitanProperty<PlaybackGroupProperties>(
                            (PlaybackGroupProperties)"ReleaseMask",
                            this.ReleaseMask.MaskValue));
                }

                // Both flags are cleared, because the two values have just been written to every
                // group and FilterUnlinkedOptions reports any mismatch in either of them under the
                // text property.
                releaseMaskLocalProperty.MixedValues = false;
                releaseMaskTextProperty.MixedValues = false;
            });
        }
    }
}
