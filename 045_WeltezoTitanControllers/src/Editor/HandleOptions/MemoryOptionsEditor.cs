/*
 * Edits the cue options of the selected memory handles from menu properties: mode, curve, delay
 * in, fade in, fade out and fixture overlap. FillUnlinkedOptions loads the curve name from the
 * context cue under Owner credentials. Each change handler ignores changes made by Owner, so
 * loading values never writes them back. A user change queues an action that writes the new value
 * to the cue of every filtered item. Timing values first set the paired source property and then,
 * for plain values, the value itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    [MenuProvider("HandleOptions.Memories")]
    public class MemoryOptionsEditor : BasePlaybackOptionsEditor<Handles.Custom.MemoryHandle, MemoryStateInfo>
    {
        #region Constants

        private const string ProviderName = "HandleOptions.Memories";

        /// <summary>
        /// Written to a timing property's paired source property when the chosen value is a plain
        /// value or AsIn (or the float -6).
        /// </summary>
        private const int SourceCue = 2048;

        /// <summary>
        /// Written to the source property instead of SourceCue when the value is UseDivider (or the
        /// float -5).
        /// </summary>
        private const int SourceCueDivider = 2049;

        #endregion

        #region Properties

        /// <summary>
        /// Public ids are the provider name plus the property name, for example
        /// "HandleOptions.Memories.Mode".
        /// </summary>
        public const string ModePropertyId = ProviderName + ".Mode";
        [MenuProperty("Mode")] private readonly MenuProperty<AcwCueMode> modeProperty;

        [MenuProperty("CurveName")] private readonly MenuProperty<string> curveNameProperty;

        public const string DelayInPropertyId = ProviderName + ".DelayIn";
        [MenuProperty("DelayIn")] private readonly MenuProperty<AcwTimeSpan> delayInProperty;

        public const string FadeInPropertyId = ProviderName + ".FadeIn";
        [MenuProperty("FadeIn")] private readonly MenuProperty<AcwTimeSpan> fadeInProperty;

        public const string FadeOutPropertyId = ProviderName + ".FadeOut";
        [MenuProperty("FadeOut")] private readonly MenuProperty<AcwTimeSpan> fadeOutProperty;

        public const string FixtureOverlapPropertyId = ProviderName + ".FixtureOverlap";
        [MenuProperty("FixtureOverlap")] private readonly MenuProperty<float> fixtureOverlapProperty;

        #endregion

        #region IMenuProvider

        protected override string Name
        {
            get { return ProviderName; }
        }

        #endregion

        #region Construction

        public MemoryOptionsEditor(PlaybackController playbackController, Handles.HandleController handleController)
            : base(playbackController, handleController)
        {
            modeProperty = new MenuProperty<AcwCueMode>(AcwCueMode.Normal)
                               {
                                   DisplayName = "Cue Fader Mode"
                               };

            curveNameProperty = new MenuProperty<string>(string.Empty)
                                    {
                                        DisplayName = "Curve"
                                    };

            delayInProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero)
                                  {
                                      DisplayName = "Delay In"
                                  };

            fadeInProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero)
                                 {
                                     DisplayName = "Fade In"
                                 };

            // The starting value is AsIn, but the default is the UseDefault time usage cast to a
            // time span, so the two differ.
            fadeOutProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn)
                                  {
                                      DisplayName = "Fade Out",
                                      DefaultValue = (AcwTimeSpan)AcwTimeUsage.UseDefault
                                  };

            // Stored as a fraction shown as a percentage: 0.5 displays as 50%. The coerce callback
            // clamps input, so 1.3 becomes 1 and -0.2 becomes 0.
            fixtureOverlapProperty = new MenuProperty<float>(1.0F)
                                         {
                                             DisplayName = "Fixture Overlap",
                                             FormatString = "0%",
                                             DefaultValue = 1,
                                             MinValue = 0,
                                             MaxValue = 1,
                                             CoerceCallback = v => Math.Max(0, Math.Min(1, v))
                                         };

            // Called last, after every property field has been assigned.
            RegisterInterfaces();
        }

        #endregion

        #region BaseOptionsEditor

        protected override void FillFilteredHandles()
        {
            // Keeps only the memory handles out of all selected handles. FilteredItems, which
            // every write loop uses, comes from this set.
            FilteredHandles = GetHandlesOfType<Handles.Custom.MemoryHandle>(AllSelectedHandles);
        }

        protected override void FillUnlinkedOptions()
        {
            // Reads the curve from the single context cue only. A clash between items is reported
            // separately by FilterUnlinkedOptions.
            var curveInfo = Playbacks.GetCurveInfo( ContextInfo.Cue.Curve );
            // Owner credentials make CurveName's value come from the cue. No handler watches
            // CurveName anyway, and the curve is changed only through SelectCurve.
            curveNameProperty.SetValue( curveInfo.Name, Property.MenuPropertyAuthorCredentials.Owner );
        }

        public override void FilterUnlinkedOptions()
        {
            // The curve name is flagged as soon as one filtered cue's curve differs from the
            // context cue's curve. Two items with curves A and B give a clash.
            if ( FilteredItems.Any( m => m.Cue.Curve != ContextInfo.Cue.Curve ) )
            {
                propertiesInValueClash.Add( curveNameProperty.Id );
            }
        }

        #endregion

        public AcwCueMode Mode
        {
            get { return modeProperty.Value; }
            set { modeProperty.Value = value; }
        }

        [MenuPropertyChanged("Mode", "Set Cue Mode")]
        protected void Mode_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // A null args or an Owner author means the change came from loading values, so nothing
            // is queued. Only other authors reach the cues.
            if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Mode has no source property, so it goes through the plain setter rather than the
                // sourced one.
                SetPlaybackCueProperty("Mode", modeProperty, Mode);
            }
        }

        public string CurveName
        {
            get { return curveNameProperty.Value; }
            set { curveNameProperty.Value = value; }
        }

        public AcwTimeSpan DelayIn
        {
            get { return delayInProperty.Value; }
            set { delayInProperty.Value = value; }
        }

        [MenuPropertyChanged("DelayIn", "Set Playback Delay In")]
        protected void DelayIn_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                // The Titan property names ("Delay", "DelaySource") differ from the menu property
                // name "DelayIn".
                SetPlaybackCueSourcedProperty("Delay", "DelaySource", delayInProperty, DelayIn);
            }
        }

        public AcwTimeSpan FadeIn
        {
            get { return fadeInProperty.Value; }
            set { fadeInProperty.Value = value; }
        }

        [MenuPropertyChanged("FadeIn", "Set Playback Fade In")]
        protected void FadeIn_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                SetPlaybackCueSourcedProperty("Fade", "FadeSource", fadeInProperty, FadeIn);
            }
        }

        public AcwTimeSpan FadeOut
        {
            get { return fadeOutProperty.Value; }
            set { fadeOutProperty.Value = value; }
        }

        [MenuPropertyChanged("FadeOut", "Set Playback Fade Out")]
        protected void FadeOut_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Setting a plain fade out value may also switch a Normal cue's mode; see the
                // FadeOut check in SetPlaybackCueSourcedProperty.
                SetPlaybackCueSourcedProperty("FadeOut", "FadeOutSource", fadeOutProperty, FadeOut);
            }
        }

        public float FixtureOverlap
        {
            get { return fixtureOverlapProperty.Value; }
            set { fixtureOverlapProperty.Value = value; }
        }

        [MenuPropertyChanged("FixtureOverlap", "Set Playback Fixture Overlap")]
        protected void FixtureOverlap_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Passed as a float, so the -5 and -6 float checks in
                // SetPlaybackCueSourcedProperty apply to this property only.
                SetPlaybackCueSourcedProperty("FixtureOverlap", "FixtureOverlapSource",
                                              fixtureOverlapProperty, FixtureOverlap);
            }
        }

        #region Menu Items

        [MenuAction("CurveList")]
        public List<MenuItem> MenuCurveList()
        {
            var result = new List<MenuItem>();

            foreach (var curve in Playbacks.CurveLibrary.Curves)
            {
                var item = new MenuItem( curve.Id.ToString(), curve.Name, curve.Name ) { Tag = curve };
                // No item is highlighted while the curve name holds mixed values, even if one name
                // matches.
                item.Highlight = !curveNameProperty.MixedValues && curve.Name == CurveName;
                result.Add( item );
            }

            return result;
        }

        [MenuAction("SelectCurve", "Set Cue Curve")]
        public void SelectCurve(MenuItem item)
        {
            // A tag that is null or not a CurveInformation leaves curveInfo null, and nothing is
            // queued.
            var curveInfo = item.Tag as CurveInformation;

            if ( curveInfo != null )
                QueueAction(
                    token =>
                        {
                            // The curve is written by id, although the menu shows and matches
                            // curves by name.
                            SetPlaybackCueProperty( token, "Curve", curveInfo.Id );
                            // Only the mixed flag is cleared here; CurveName keeps its previous
                            // text.
                            curveNameProperty.MixedValues = false;
                        } );
        }

        #endregion

        /// <summary>
        /// Writes a timing property and its source property to every filtered cue in one queued
        /// action, all under the same token.
        /// </summary>
        private void SetPlaybackCueSourcedProperty(string titanPropertyId, string titanSourcePropertyId,
                                                   MenuProperty panelProperty, object titanValue)
        {
            QueueAction(
                token =>
                    {
                        foreach ( var filteredItem in FilteredItems )
                        {
                            // A float of -5 takes the same branch as the UseDivider time span.
                            // Only the source is set, with SourceCueDivider and the last argument
                            // true, and no value is written.
                            if ( ( titanValue is float && (float)titanValue == -5f ) ||
                                 ( titanValue is AcwTimeSpan && (AcwTimeSpan)titanValue == (AcwTimeSpan)AcwTimeUsage.UseDivider ) )
                            {
                                CueLibrary.AlterCuePropertyTimeSource(
                                    token, new AcwProgrammerIdPair( filteredItem.PlaybackInfo.Id, filteredItem.Cue.Id ),
                                    new TitanProperty<PlaybackCueProperties>(
                                        titanSourcePropertyId, SourceCueDivider ), true );
                            }
                            else if ( ( titanValue is float && (float)titanValue == -6f ) ||
                                      ( titanValue is AcwTimeSpan && (AcwTimeSpan)titanValue == (AcwTimeSpan)AcwTimeUsage.AsIn ) )
                            {
                                // A float of -6 or an AsIn time span only sets the source to
                                // SourceCue, with the last argument false. The value property is
                                // left untouched.
                                CueLibrary.AlterCuePropertyTimeSource(
                                    token, new AcwProgrammerIdPair( filteredItem.PlaybackInfo.Id, filteredItem.Cue.Id ),
                                    new TitanProperty<PlaybackCueProperties>(
                                        titanSourcePropertyId,
                                        SourceCue ),
                                    false );
                            }
                            else
                            {
                                // Any other value first resets the source to SourceCue and then
                                // writes the value, in that order, within the same token.
                                CueLibrary.AlterCuePropertyTimeSource(
                                    token, new AcwProgrammerIdPair( filteredItem.PlaybackInfo.Id, filteredItem.Cue.Id ),
                                    new TitanProperty<PlaybackCueProperties>(
                                        titanSourcePropertyId, SourceCue ), false );

                                CueLibrary.SetPlaybackCuePropertyValue( token, filteredItem.PlaybackInfo.Id,
                                                                        filteredItem.Cue.Id,
                                                                        new TitanProperty<PlaybackCueProperties>(
                                                                            titanPropertyId, titanValue ) );

                                // After a plain fade out is written, a cue whose fader mode is
                                // Normal is also set to AUTO_DOWNSTREAM. Cues in other modes keep
                                // their mode.
                                if ( titanPropertyId == "FadeOut" &&
                                     filteredItem.FaderMode == AcwCueMode.Normal )
                                    CueLibrary.SetPlaybackCuePropertyValue( token, filteredItem.PlaybackInfo.Id,
                                                                            filteredItem.Cue.Id,
                                                                            new TitanProperty<PlaybackCueProperties>(
                                                                                "Mode", AcwCueMode.AUTO_DOWNSTREAM ) );
                            }
                        }

                        // Cleared once, after every item has been written, so the panel shows the
                        // single new value.
                        panelProperty.MixedValues = false;
                    } );
        }

        private void SetPlaybackCueProperty(string titanPropertyId, MenuProperty panelProperty, object titanValue)
        {
            QueueAction(
                token =>
                    {
                        // This overload takes no token of its own, so it wraps the token overload
                        // in a queued action.
                        SetPlaybackCueProperty( token, titanPropertyId, titanValue );
                        panelProperty.MixedValues = false;
                    } );
        }

        /// <summary>
        /// Writes one property with the same value to every filtered cue, with no source handling.
        /// Callers supply the token, and SelectCurve uses this directly inside its own action.
        /// </summary>
        private void SetPlaybackCueProperty(AcwTransactionToken token, string titanPropertyId, object titanValue)
        {
            foreach ( var filteredItem in FilteredItems )
            {
                CueLibrary.SetPlaybackCuePropertyValue( token, filteredItem.PlaybackInfo.Id, filteredItem.Cue.Id,
                                                        new TitanProperty<PlaybackCueProperties>(
                                                            titanPropertyId, titanValue ) );
            }
        }
    }
}
