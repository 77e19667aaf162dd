/*
 * Binds a cue editor's menu properties to playback cue settings in both directions.
 * FillCueProperties and FillCuePropertiesMultipleCues load values into the observable fields using
 * Owner author credentials. The *_ValueChanged handlers skip changes made by that author and act
 * only on edits from other authors. They build a transaction token and route each change through
 * the SetCueProperty overloads. Those overloads apply the change to every cue in
 * CueSelection.CueSelection via Playbacks and then set StartNew on the selection.
 */
using System.Linq;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Playbacks;
using System;
using Weltezo.Menus;
using Weltezo.Menus.Commands;

using Weltezo.Menus.Property;


using Weltezo.Titan.Controllers;

namespace Weltezo.Titan.Controllers.Editor
{
    public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
    {
        #region Methods
        /// <summary>
        /// Fills the current editor with up to date values from a Cue
        /// </summary>
        /// <param name="timeInfo"></param>
        protected void FillCueProperties(PlaybackCueInformation timeInfo)
        {
            // A null timeInfo leaves every field as it was; nothing is cleared or reset.
            if (timeInfo != null)
            {
                // Times are handled differently, the values are stored separately from the time constant
                // being set.
                cueDelayInTime.SetValue(timeInfo.Delay.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.Delay.Value, MenuPropertyAuthorCredentials.Owner);
                cueFadeInTime.SetValue(timeInfo.Fade.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.Fade.Value, MenuPropertyAuthorCredentials.Owner);
                cueDelayOutTime.SetValue(timeInfo.DelayOut.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.DelayOut.Value, MenuPropertyAuthorCredentials.Owner);
                cueFadeOutTime.SetValue(timeInfo.FadeOut.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.FadeOut.Value, MenuPropertyAuthorCredentials.Owner);
                // Fixture overlap is a float, so a Specified source is shown as -5f.
                // CueFixtureOverlap_ValueChanged turns -5f back into a disabled-plus-Programmer
                // source.
                cueFixtureOverlap.SetValue(timeInfo.FixtureOverlap.Source.HasFlag(AcwControlSource.Specified) ? -5f : timeInfo.FixtureOverlap.Value, MenuPropertyAuthorCredentials.Owner);

                // Link Offset and Type
                cueLinkOffset.SetValue(new ObservableLinkValue(timeInfo.LinkOffset), MenuPropertyAuthorCredentials.Owner);
                // The offset type is taken from the same LinkOffset that was wrapped on the line
                // above, so the value and its type stay paired.
                cueLinkOffsetType.SetValue(timeInfo.LinkOffset.ValueType, MenuPropertyAuthorCredentials.Owner);

                // Move In Dark
                cueMoveInDarkDelay.SetValue(timeInfo.MoveInDarkDelay.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.MoveInDarkDelay.Value , MenuPropertyAuthorCredentials.Owner);
                cueMoveInDarkFade.SetValue(timeInfo.MoveInDarkFade.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.MoveInDarkFade.Value, MenuPropertyAuthorCredentials.Owner);

                // Autoload
                cueAutoloadDelay.SetValue(timeInfo.AutoloadDelay.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.AutoloadDelay.Value, MenuPropertyAuthorCredentials.Owner);
                cueAutoloadFade.SetValue(timeInfo.AutoloadFade.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.AutoloadFade.Value, MenuPropertyAuthorCredentials.Owner);
                cueAutoloadFadeOut.SetValue(timeInfo.AutoloadFadeOut.Source.HasFlag(AcwControlSource.Specified) ? AcwTimeSpan.Disabled : timeInfo.AutoloadFadeOut.Value, MenuPropertyAuthorCredentials.Owner);

                // The seven *InProgrammer flags are read from ProgrammerCueTimeSourceProperties
                // built on this cue's info, not from the Source flags tested above.
                var timeSource = new ProgrammerCueTimeSourceProperties(timeInfo);
                FadeInProgrammer = timeSource.IsFadeTimeInProgrammer;
                DelayInProgrammer = timeSource.IsDelayTimeInProgrammer;
                FadeOutInProgrammer = timeSource.IsFadeOutTimeInProgrammer;
                DelayOutInProgrammer = timeSource.IsDelayOutTimeInProgrammer;
                FixtureOverlapInProgrammer = timeSource.IsFixtureOverlapInProgrammer;
                MoveInDarkFadeInProgrammer = timeSource.IsMoveInDarkFadeInProgrammer;
                MoveInDarkDelayInProgrammer = timeSource.IsMoveInDarkDelayInProgrammer;

                // Cue Properties
                cueLink.SetValue(timeInfo.Link, MenuPropertyAuthorCredentials.Owner);
                cueMode.SetValue(timeInfo.Mode, MenuPropertyAuthorCredentials.Owner);
                cueSpeedMultiplierProperty.SetValue(timeInfo.SpeedMultiplier, MenuPropertyAuthorCredentials.Owner);
                cueMoveInDark.SetValue(timeInfo.MoveInDark, MenuPropertyAuthorCredentials.Owner);
                cueMoveInDarkTrigger.SetValue(timeInfo.MoveInDarkTrigger, MenuPropertyAuthorCredentials.Owner);
                cueMoveInDarkInhibit.SetValue(timeInfo.MoveInDarkInhibit, MenuPropertyAuthorCredentials.Owner);
                cueLegend.SetValue(timeInfo.Name, MenuPropertyAuthorCredentials.Owner);
                cueCurve.SetValue(timeInfo.Curve, MenuPropertyAuthorCredentials.Owner);
                cueNotes.SetValue(timeInfo.Notes, MenuPropertyAuthorCredentials.Owner);
                cueTracking.SetValue(timeInfo.Tracking, MenuPropertyAuthorCredentials.Owner);
                // Every write in this block passes Owner credentials, which the Author checks in
                // the change handlers use to skip these loads.
                disabled.SetValue(timeInfo.Disabled,MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// Used when several cues are selected. Fields that can be compared across cues are set by
        /// the comparers; the rest get fixed neutral values.
        /// </summary>
        protected void FillCuePropertiesMultipleCues()
        {
            // The Programmer flags are all cleared rather than merged across the selection.
            FadeInProgrammer = false;
            DelayInProgrammer = false;
            FadeOutInProgrammer = false;
            DelayOutInProgrammer = false;
            FixtureOverlapInProgrammer = false;
            MoveInDarkFadeInProgrammer = false;
            MoveInDarkDelayInProgrammer = false;

            // These five fields get fixed values: mode Snap, empty legend and notes, curve -1, and
            // link offset type Time. None of them is read from any cue.
            cueMode.SetValue(AcwCueMode.Snap, MenuPropertyAuthorCredentials.Owner);
            cueLegend.SetValue(string.Empty, MenuPropertyAuthorCredentials.Owner);
            cueNotes.SetValue(string.Empty, MenuPropertyAuthorCredentials.Owner);
            cueCurve.SetValue(-1, MenuPropertyAuthorCredentials.Owner);
            cueLinkOffsetType.SetValue(AcwLinkOffsetType.Time, MenuPropertyAuthorCredentials.Owner);

            // Each comparer receives a fresh list copy of the current selection and sets its own
            // field from the values it finds there.
            foreach (var entry in actionParameterComparisors)
            {
                entry.TestValuesAndSet(CueSelection.CueSelection.ToList());
            }
        }

        /// <summary>
        /// Sets a cue property via the Playback Pool. No local changes are committed.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="property">Property constant to set.</param>
        /// <param name="value">New value to set the property.</param>
        protected virtual void SetCueProperty(AcwTransactionToken token, string property, object value)
        {
            // Each selected cue gets its own update call, all under the one token. An empty
            // selection writes nothing but still sets StartNew.
            foreach (var cueHandle in CueSelection.CueSelection)
            {
                // The string property name is cast to PlaybackCueProperties and paired with the
                // untyped value in a TitanProperty.
                Playbacks.UpdatePlaybackCueProperty(token, cueHandle, new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)property, value));
            }
            
            // StartNew is set only after the whole batch has been sent for the selection.
            CueSelection.CueSelection.StartNew = true;
        }

        /// <summary>
        /// Sets control source of the current Cue Editor selection
        /// on or off for the property. This will also mark the source
        /// as Programmer, or remove it.
        /// </summary>
        /// <param name="token">Transaction token to use</param>
        /// <param name="property">Property to set</param>
        /// <param name="value">Source value (Programmer / Blocked</param>
        /// <param name="bAdd">True to set it on, false to reset.</param>
        protected virtual void SetCueProperty(AcwTransactionToken token, string property, AcwControlSource value, bool bAdd)
        {
            // Adds the source flags to each selected cue when bAdd is true and removes them when
            // it is false, all under the caller's token.
            foreach (var cueHandle in CueSelection.CueSelection)
            {
                Playbacks.UpdateCueControlSource(token, property, value, cueHandle, bAdd);
            }
            CueSelection.CueSelection.StartNew = true;
        }

        [MenuAction("TogglePropertyOnOff", typeof(StringHandler))]
        public void TogglePropertyOnOff(string propertyId)
        {
            // Null, empty or whitespace ids return at once without a provider lookup.
            if (string.IsNullOrWhiteSpace(propertyId))
                return;

            ActionParameter prop = Provider.GetProperty(propertyId);

            // Only AcwTimeSpan values are toggled. Unknown ids and properties of any other type
            // are left untouched.
            if (prop != null && prop.Value is AcwTimeSpan)
            {
                var oldTime = (AcwTimeSpan)prop.Value;
                // Flips the usage between Disabled and Default and keeps TimeOrDefault. For
                // example, a Default time of 3 seconds becomes Disabled with 3 seconds still
                // stored, and toggling again restores Default with 3 seconds.
                prop.Value = new AcwTimeSpan(oldTime.TimeType == AcwTimeUsage.Disabled ? AcwTimeUsage.Default : AcwTimeUsage.Disabled, oldTime.TimeOrDefault);
            }
        }

        [MenuAction("ResetCuePropertyToGlobalTime", typeof(CuePropertyHandler))]
        public void ResetCuePropertyToGlobalTime(CueProperties property)
        {
            // Each time case writes through the public property setter, so the value lands in the
            // observable field. Cases not listed here fall through with no change.
            switch (property)
            {
                case CueProperties.DelayIn:
                    CueDelayInTime = AcwTimeSpan.Global;
                    break;
                case CueProperties.DelayOut:
                    CueDelayOutTime = AcwTimeSpan.Global;
                    break;
                case CueProperties.FadeIn:
                    CueFadeInTime = AcwTimeSpan.Global;
                    break;
                case CueProperties.FadeOut:
                    CueFadeOutTime = AcwTimeSpan.Global;
                    break;
                case CueProperties.AutoloadDelay:
                    CueAutoloadDelay = AcwTimeSpan.Global;
                    break;
                case CueProperties.AutoloadFade:
                    CueAutoloadFade = AcwTimeSpan.Global;
                    break;
                case CueProperties.AutoloadFadeOut:
                    CueAutoloadFadeOut = AcwTimeSpan.Global;
                    break;
                case CueProperties.FixtureOverlap:
                    // Fixture overlap is a float rather than an AcwTimeSpan, so it is reset with a
                    // number.
                    CueFixtureOverlap = -2; // Global value
                    break;
                // Link offset and its type match a case but have no reset.
                case CueProperties.LinkOffset:
                case CueProperties.LinkOffsetType:
                    break;

            }
        }

        [MenuAction("ResetCuePropertyToDisabledTime", typeof(CuePropertyHandler))]
        public void ResetCuePropertyToDisabledTime(CueProperties property)
        {
            // Only the three autoload times have a disabled reset. Any other property is ignored.
            switch (property)
            {
                case CueProperties.AutoloadDelay:
                    CueAutoloadDelay = AcwTimeSpan.Disabled;
                    break;
                case CueProperties.AutoloadFade:
                    CueAutoloadFade = AcwTimeSpan.Disabled;
                    break;
                case CueProperties.AutoloadFadeOut:
                    CueAutoloadFadeOut = AcwTimeSpan.Disabled;
                    break;
            }
        }
        #endregion
        
        #region Cue Properties

        /// <summary>
        /// CueDelayInTime with support for observers
        /// </summary>
        public AcwTimeSpan CueDelayInTime
        {
            // The getter and setter pass straight through to the observable field, which carries
            // the change notification.
            get
            {
                return cueDelayInTime.Value; 
            }
            set
            {
                cueDelayInTime.Value = value;
            }
        }
        /// <summary>
        /// Set the delay in time of the selected playbacks
        /// </summary>
        /// <param name="sender">ActionParameterChangedEventArgs type</param>
        /// <param name="args"></param>
        [MenuPropertyChanged("CueDelayInTime", "Set Delay In Time")]
        protected void CueDelayInTime_ValueChanged(object sender, EventArgs args)
        {
            var changedArgs = args as ActionParameterChangedEventArgs;
            // Skips missing args, Owner-authored loads and null values; the null check also keeps
            // the AcwTimeSpan casts below from failing.
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
            {
                AnnotateTimeValueChanged(changedArgs);
                var token = CreateToken("Delay");
                
                // Disabled adds the AllSourcesDisabled and Programmer flags. Default only removes
                // AllSourcesDisabled and leaves the stored time as it is.
                if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Disabled)
                {
                    SetCueProperty(token, "DelaySource", AcwControlSource.AllSourcesDisabled | AcwControlSource.Programmer, true);
                }
                else if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Default)
                {
                    SetCueProperty(token, "DelaySource", AcwControlSource.AllSourcesDisabled, false);
                }
                else 
                {
                    // For a concrete time the disabled flag is cleared first and the value written
                    // second, both under the same token.
                    SetCueProperty(token, "DelaySource", AcwControlSource.AllSourcesDisabled, false);
                    SetCueProperty(token, "Delay", (AcwTimeSpan)changedArgs.NewValue);
                }
            }
        }

        /// <summary>
        /// Builds a property-edit token keyed by the context cue's TitanId and the property name
        /// given.
        /// </summary>
        private AcwTransactionToken CreateToken(string propertyId)
        {
            // With no context cue handle the id falls back to 0.
            var id = ContextCueHandle != null ? ContextCueHandle.TitanId : 0;
            var token = Session.CreatePropertyEditToken(id, propertyId, null);
            return token;
        }

        private void AnnotateTimeValueChanged(ActionParameterChangedEventArgs changedArgs)
        {
        }

        /// <summary>
        /// CueFadeInTime with support for observers
        /// </summary>
        public AcwTimeSpan CueFadeInTime 
        {
            get
            {
                return cueFadeInTime.Value; 
            }
            set
            {
                cueFadeInTime.Value = value;
            }
        }
        [MenuPropertyChanged("CueFadeInTime", "Set Fade In Time")]
        protected void CueFadeInTime_ValueChanged(object sender, EventArgs args)
        {
            var changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
            {                
                AnnotateTimeValueChanged(changedArgs);
                var token = CreateToken("Fade");
                
                if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Disabled)
                {
                    SetCueProperty(token, "FadeSource", AcwControlSource.AllSourcesDisabled | AcwControlSource.Programmer, true);
                }
                else if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Default)
                {
                    SetCueProperty(token, "FadeSource", AcwControlSource.AllSourcesDisabled, false);
                }
                else
                {
                    SetCueProperty(token, "FadeSource", AcwControlSource.AllSourcesDisabled, false);
                    SetCueProperty(token, "Fade", (AcwTimeSpan)changedArgs.NewValue);
                }
            }
        }

        public AcwTimeSpan CueDelayOutTime 
        {
            get
            {
                return cueDelayOutTime.Value; 
            }
            set
            {
                cueDelayOutTime.Value = value;
            }
        }
        [MenuPropertyChanged("CueDelayOutTime", "Set Delay Out Time")]
        protected void CueDelayOutTime_ValueChanged(object sender, EventArgs args)
        {
            var changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
            {
                AnnotateTimeValueChanged(changedArgs);
                var token = CreateToken("DelayOut");

                if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Disabled)
                {
                    SetCueProperty(token, "DelayOutSource", AcwControlSource.AllSourcesDisabled | AcwControlSource.Programmer, true);
                }
                else if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Default)
                {
                    SetCueProperty(token, "DelayOutSource", AcwControlSource.AllSourcesDisabled, false);
                }
                else
                {
                    SetCueProperty(token, "DelayOutSource", AcwControlSource.AllSourcesDisabled, false);
                    SetCueProperty(token, "DelayOut", (AcwTimeSpan)changedArgs.NewValue);
                }
            }
        }

        public AcwTimeSpan CueFadeOutTime 
        {
            get
            {
                return cueFadeOutTime.Value; 
            }
            set
            {
                cueFadeOutTime.Value = value;
            }
        }
        [MenuPropertyChanged("CueFadeOutTime", "Set Fade Out Time")]
        protected void CueFadeOutTime_ValueChanged(object sender, EventArgs args)
        {
            var changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
            {
                AnnotateTimeValueChanged(changedArgs);
                var token = CreateToken("FadeOut");

                if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Disabled)
                {
                    SetCueProperty(token, "FadeOutSource", AcwControlSource.AllSourcesDisabled | AcwControlSource.Programmer, true);
                }
                else if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeSpan.Default)
                {
                    SetCueProperty(token, "FadeOutSource", AcwControlSource.AllSourcesDisabled, false);
                }
                else
                {
                    SetCueProperty(token, "FadeOutSource", AcwControlSource.AllSourcesDisabled, false);
                    SetCueProperty(token, "FadeOut", (AcwTimeSpan)changedArgs.NewValue);

                    // The cast to object makes the type test run on the runtime value.
                    if ((object)SelectedPlayback is MemoryHandle)
                    {
                        MemoryStateInfo info = (SelectedPlayback as MemoryHandle).Info;
                        // The mode switch happens only when a fade-out time is set, not on
                        // Disabled or Default. It checks the selected memory's current cue, and a
                        // Snap cue is moved to Crossfade under the same token.
                        if (info != null && info.CueInfo != null && info.CueInfo.Cue.Mode == AcwCueMode.Snap)
                        {
                            SetCueProperty(token, "Mode", AcwCueMode.Crossfade);
                        }
                    }
                }
            }
        }

				public float CueFixtureOverlap
				{
					get
					{
						return cueFixtureOverlap.Value;
					}
					set
					{
						cueFixtureOverlap.Value = value;
					}
				}
				[MenuPropertyChanged("CueFixtureOverlap", "Set Fixture Overlap")]
				protected void CueFixtureOverlap_ValueChanged(object sender, EventArgs args)
				{
						var changedArgs = args as ActionParameterChangedEventArgs;
						if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
						{
								var token = CreateToken("FixtureOverlap");

								// The sentinel floats map the same way as the time handlers: -5f
								// disables with Programmer, -6f clears the disabled flag only, and
								// any other number clears the flag and stores the value.
								if ((float)changedArgs.NewValue == -5f)
								{
									SetCueProperty(token, "FixtureOverlapSource", AcwControlSource.AllSourcesDisabled | AcwControlSource.Programmer, true);
								}
								else if ((float)changedArgs.NewValue == -6f)
								{
										SetCueProperty(token, "FixtureOverlapSource", AcwControlSource.AllSourcesDisabled, false);
								}
								else
								{
										SetCueProperty(token, "FixtureOverlapSource", AcwControlSource.AllSourcesDisabled, false);
										SetCueProperty(token, "FixtureOverlap", (float)changedArgs.NewValue);
								}
						}
				}

				public ObservableLinkValue CueLinkOffset
				{
					get
					{
						return cueLinkOffset.Value;
					}
					set
					{
						cueLinkOffset.Value = value;
					}
				}
				[MenuPropertyChanged("CueLinkOffset", "Set Link Offset")]
				protected void CueLinkOffset_ValueChanged(object sender, EventArgs args)
				{
						var changedArgs = args as ActionParameterChangedEventArgs;
						if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
						{
                                                    var token = CreateToken("Trigger");
							
                                                    // If the current link is Multi_Link, it is switched
                                                    // to Trigger before the offset is written, under the
                                                    // same token.
                                                    if (CueLink == AcwLinkType.Multi_Link)
                                                    {
                                                        // Change the Link status to Trigger
                                                        SetCueProperty(token, "Trigger", AcwLinkType.Trigger);
                                                    }
						
						// The offset goes to one of two cue properties, chosen by the offset type
						// currently shown: StartCueOffset for Percent, LinkOffsetTime otherwise.
						if (CueLinkOffsetType == AcwLinkOffsetType.Percent)
						{
							var offset = ((ObservableLinkValue)changedArgs.NewValue).Offset;
							SetCueProperty(token, "StartCueOffset", offset);
						}
						else
						{
							// In time mode the raw Offset is taken as seconds. For example, an
							// Offset of 1.5 is stored as a 1.5-second LinkOffsetTime.
							var offset = AcwTimeSpan.FromSeconds(((ObservableLinkValue)changedArgs.NewValue).Offset);
							SetCueProperty(token, "LinkOffsetTime", offset);
						}
						}             
				}

				public AcwLinkOffsetType CueLinkOffsetType
				{
					get
					{
						return cueLinkOffsetType.Value;
					}
					set
					{
						cueLinkOffsetType.Value = value;
					}
				}
				[MenuPropertyChanged("CueLinkOffsetType", "Set Link Offset")]
				protected void CueLinkOffsetType_ValueChanged(object sender, EventArgs args)
				{
						var changedArgs = args as ActionParameterChangedEventArgs;
						if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
						{
                                                    var token = CreateToken("Trigger");

                                                    // Changing the type converts the current offset
                                                    // rather than keeping the number as it is. The
                                                    // branch follows the new type, not the old one.
                                                    if ((AcwLinkOffsetType)changedArgs.NewValue == AcwLinkOffsetType.Percent)
                                                    {
                                                            // Percent mode divides by 100. For example, an
                                                            // Offset of 50 becomes a StartCueOffset of 0.5.
                                                            var offset = CueLinkOffset.Offset / 100f;
                                                            SetCueProperty(token, "StartCueOffset", offset);
                                                    }
                                                    else
                                                    {
                                                            // Time mode multiplies by 100 before converting to
                                                            // seconds. For example, an Offset of 0.5 becomes 50
                                                            // seconds.
                                                            var offset = AcwTimeSpan.FromSeconds(CueLinkOffset.Offset * 100f);
                                                            SetCueProperty(token, "LinkOffsetTime", offset);
                                                    }
						}             
				}

				public AcwLinkType CueLink
				{
					get
					{
						return cueLink.Value;
					}
					set
					{
						cueLink.Value = value;
					}
				}
				[MenuPropertyChanged("CueLink", "Set Cue Link")]
				protected void CueLink_ValueChanged(object sender, EventArgs args)
				{
						var changedArgs = args as ActionParameterChangedEventArgs;
						if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
						{
								// Unlike the time handlers, this one uses a script token rather
								// than a property-edit token.
								var token = Session.CreateScriptToken(null);
								
								var newValue = (AcwLinkType)changedArgs.NewValue;
								
								// For a chase, any link type other than Multi_Link first writes
								// StartCueOffset -2f, before Trigger is set under the same token.
								if (newValue != AcwLinkType.Multi_Link)
								{
										if(SelectedPlayback is ChaseHandle)
										{
												SetCueProperty(token, "StartCueOffset", -2f);
										}
								}
								// Trigger is written for every link value, Multi_Link included.
								SetCueProperty(token, "Trigger", newValue);      
						}
				}

				public AcwCueMode CueMode
				{
					get
					{
						return cueMode.Value;
					}
					set
					{
						cueMode.Value = value;
					}
				}
				[MenuPropertyChanged("CueMode", "Set Playback Mode")]
				protected void CueMode_ValueChanged(object sender, EventArgs args)
				{
						var changedArgs = args as ActionParameterChangedEventArgs;
						if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
						{
								// Mode changes are sent only when the selected playback is a
								// memory. Other playback types ignore this edit.
								if (SelectedPlayback != null && SelectedPlayback is MemoryHandle)
								{
										var memoryInfo = SelectedPlayback.Info as PlaybackStateInfo;
										if (memoryInfo != null)
										{

                                                                                        // Only the first cue of the memory is targeted,
                                                                                        // addressed by playback id and cue number, not
                                                                                        // through the cue selection loop.
                                                                                        var cueNumber = memoryInfo.Cues.FirstOrDefault().Id;
                                                                                        Playbacks.UpdatePlaybackCueProperty(Session.CreateScriptToken(null), SelectedPlayback.PlaybackId, cueNumber, new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)"Mode", CueMode));

										// StartNew is set here directly because this path does not
										// go through SetCueProperty.
										CueSelection.CueSelection.StartNew = true;
										}
								}
						}
				}

				public AcwTrackingType CueTracking
				{
					get
					{
						return cueTracking.Value;
					}
					set
					{
						cueTracking.Value = value;
					}
				}
				[MenuPropertyChanged("CueTracking", "Set Cue Tracking")]
				protected void CueTracking_ValueChanged(object sender, EventArgs args)
				{
						var changedArgs = args as ActionParameterChangedEventArgs;
						if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
						{
								// Tracking is written to the whole selection before the
								// per-fixture reset below runs.
								var token = Session.CreateScriptToken(null);

								SetCueProperty(token, "Tracking", (AcwTrackingType)changedArgs.NewValue);

								// Remove all the cue fixture tracking settings so the engine doesn't use these
								foreach (var cue in CueSelection.CueSelection)
									foreach (var fixture in cue.Info.Fixtures.Values)
										fixture.Info.FixtureTracking = AcwTrackingType.Default;
						}
				}

				public bool? Disabled 
				{
					get 
					{ 
						return disabled.Value; 
					}
					set
					{
						disabled.Value = value;
					}
				}
				[MenuPropertyChanged("Disabled", "Set Cue Disabled")]
				protected void Disabled_ValueChanged(object sender, EventArgs args)
				{
					var changedArgs = args as ActionParameterChangedEventArgs;
					if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
					{
						var token = Session.CreateScriptToken(null);
						// Although the field is nullable, the new value is cast to bool, so a null
						// value would throw here.
						SetCueProperty(token,"Disabled", (bool)changedArgs.NewValue);
					}					
				}

				/// <summary>
				/// Only a getter and setter are kept for the legend; no change handler for it
				/// appears here.
				/// </summary>
				public string CueLegend
				{
					get
					{
						return cueLegend.Value;
					}
					set
					{
						cueLegend.Value = value;
					}
				}
				#endregion
    }
}
