using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console.Triggers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// Base controller for the Audio
    /// </summary>
    [MenuProvider("Audio")]
    public class AudioController : Controller
    {
        #region Public Properties
        /// <summary>
        /// The panel decoder which provides the audio input
        /// </summary>
        public PanelItemDecoder Panel
        {
            // Detaches all three handlers from the outgoing decoder before swapping, so an old
            // decoder never calls into this controller. Assigning null leaves the controller
            // detached.
            get { return panel; }
            set
            {
                if (panel != null)
                {
                    panel.AudioPanelConnected -= OnAudioPanelConnected;
                    panel.AudioLevelChanged -= OnPanelAudioLevelChanged;
                    // StimulusEvent is static, so it is shared by all decoders. While subscribed,
                    // the static delegate keeps this controller reachable, which is why every exit
                    // path goes through this setter.
                    PanelItemDecoder.StimulusEvent -= OnStimulus;
                }

                panel = value;

                if (panel != null)
                {
                    panel.AudioPanelConnected += OnAudioPanelConnected;
                    panel.AudioLevelChanged += OnPanelAudioLevelChanged;
                    PanelItemDecoder.StimulusEvent += OnStimulus;
                }
            }
        }
        private PanelItemDecoder panel;

        /// <summary>
        /// Defines the locking object used when editing the state of the <see cref="BandsInformation"/>.
        /// <para>Use this object to wrap logic which edits all properties of a <see cref="PanelBandInformation"/></para>
        /// </summary>
        public object BandsInformationLock = new object();
        /// <summary>
        /// Dictionary of band information
        /// </summary>
        public Dictionary<PanelBandKey, PanelBandInformation> BandsInformation
        {
            get { return bandsInformation; }
            set { bandsInformation = value; }
        }
        private Dictionary<PanelBandKey, PanelBandInformation> bandsInformation = new Dictionary<PanelBandKey, PanelBandInformation>();

        /// <summary>
        /// If audio triggers are enabled
        /// </summary>
        public bool AudioTriggersEnabled
        {
            get { return audioTriggersEnabled.Value; }
            set { audioTriggersEnabled.Value = value; }
        }
        [MenuProperty("AudioTriggersEnabled")] readonly MenuProperty<bool> audioTriggersEnabled = new MenuProperty<bool>(false);


        /// <summary>
        /// Gain value for audio input
        /// </summary>
        public float GainLevel
        {
            get { return gainLevel.Value; }
            set { gainLevel.Value = value; }
        }
        [MenuProperty("GainLevel")] readonly MenuProperty<float> gainLevel = new MenuProperty<float>(0.0f);


        /// <summary>
        /// Status for auto gain
        /// </summary>
        public bool AutoGain
        {
            get { return autoGain.Value; }
            set { autoGain.Value = value; }
        }
        [MenuProperty("AutoGain")] readonly MenuProperty<bool> autoGain = new MenuProperty<bool>(false);

        #endregion

        #region Protected Properties
        /// <summary>
        /// The triggers controller holding the trigger mappings
        /// </summary>
        protected TriggersController Triggers { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for the audio controller
        /// </summary>
        public AudioController(PanelItemDecoder panel, TriggersController triggers)
        {
            // Assigning through the property, not the field, is what attaches the handlers.
            Panel = panel;
            Triggers = triggers;

            RegisterInterfaces();
            Reset();
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Destructor for this object.
        /// </summary>
        /// <param name="disposing">If true managed resources will be released</param>
        public override void Dispose(bool disposing)
        {
            // Going through the setter detaches the handlers, including the static StimulusEvent
            // one.
            Panel = null;

            base.Dispose(disposing);
        }

        #endregion

        #region System Configuration
        /// <summary>
        /// Registers the interfaces that this controller supports.
        /// </summary>
        /// <remarks>This controller registers a provider for actions</remarks>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Audio.Controller", this);
        }

        #endregion

        #region Controller Implementation

        /// <summary>
        /// Resets the controller
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            RefreshProperties();
        }

        protected override void RefreshProperties()
        {
            // Restores defaults only in the stored values (no bands, triggers off, gain 0, auto
            // gain off). The panel is not told; OnAudioPanelConnected or the Set* methods push
            // state to it.
            BandsInformation.Clear();
            AudioTriggersEnabled = false;
            GainLevel = 0.0f;
            AutoGain = false;
            base.RefreshProperties();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Resends the current audio state when an audio panel connects
        /// </summary>
        private void OnAudioPanelConnected(object sender, EventArgs e)
        {
            // A newly connected panel gets the full current state: gain level, gain mode, then the
            // trigger state of every known band.
            SetGainLevel(GainLevel);
            SetGainState(AutoGain);
            lock (BandsInformationLock)
            {
                foreach (PanelBandInformation info in BandsInformation.Values)
                {
                    // SetBandState takes the same lock again, which is allowed because C# locks
                    // are re-entrant on the same thread.
                    SetBandState(info.Key, info.TriggerEnabled);
                }
            }
        }

        /// <summary>
        /// Raised when a band is triggered
        /// </summary>
        public event EventHandler<AudioBandEvent> BandTriggered;
        
        /// <summary>
        /// Receives stimuli from every decoder, because the event is static. Only AudioBandEvent
        /// data is forwarded; any other stimulus is ignored.
        /// </summary>
        private void OnStimulus(object sender, StimulusEventArgs e)
        {
            AudioBandEvent bandEvent = e.StimulusData as AudioBandEvent;
            if (bandEvent != null && this.BandTriggered != null)
            {
                this.BandTriggered(this, bandEvent);
            }
        }
        
        /// <summary>
        /// Raised when the bands change
        /// </summary>
        public event EventHandler BandsChanged;
        /// <summary>
        /// Raised when a band level changes
        /// </summary>
        public event EventHandler<AudioBandEvent> BandLevelChanged;

        /// <summary>
        /// The first report for a panel/band pair only adds the band and raises BandsChanged, not
        /// BandLevelChanged. Later reports update Level and raise BandLevelChanged. Both events are
        /// raised while BandsInformationLock is held.
        /// </summary>
        private void OnPanelAudioLevelChanged(object sender, AudioBandEvent e)
        {
            PanelBandKey key = new PanelBandKey(e.PanelId, e.FrequencyBand);

            lock (BandsInformationLock)
            {
                PanelBandInformation info;
                if (!BandsInformation.TryGetValue(key, out info))
                {
                    this.BandsInformation.Add(key, new PanelBandInformation(e));
                    if (this.BandsChanged != null)
                    {
                        this.BandsChanged(this, EventArgs.Empty);
                    }
                    return;
                }

                //Update the band level
                info.Level = e.Level;
                if (this.BandLevelChanged != null)
                {
                    this.BandLevelChanged(this, e);
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Sets all audio triggers on or off
        /// </summary>
        public void SetAllAudioTriggersState(bool enabled)
        {
            // Only bands already known are switched. A band first reported later is not touched by
            // this call.
            AudioTriggersEnabled = enabled;
            lock (BandsInformationLock)
            {
                foreach (KeyValuePair<PanelBandKey, PanelBandInformation> info in BandsInformation)
                {
                    SetBandState(info.Key, AudioTriggersEnabled);
                }
            }
        }

        /// <summary>
        /// Sets the state of an audio trigger
        /// </summary>
        /// <param name="key">Identifier for the trigger</param>
        /// <param name="enabled">Enabled status of the trigger</param>
        public void SetBandState(PanelBandKey key, bool enabled)
        {
            // The key must already be in BandsInformation, because the TryGetValue result is not
            // checked. Disabling removes the panel trigger; enabling (re)creates it at the stored
            // threshold.
            lock (BandsInformationLock)
            {
                PanelBandInformation info;
                BandsInformation.TryGetValue(key, out info);
                info.TriggerEnabled = enabled;

                if (!info.TriggerEnabled)
                {
                    Panel.RemoveAudioTrigger(key.PanelId, key.FrequencyBand);
                }
                else
                {
                    Panel.CreateAudioTrigger(key.PanelId, key.FrequencyBand, false, info.ThresholdLevel);
                }
            }
        }

        /// <summary>
        /// Sets the trigger level of an audio trigger
        /// </summary>
        /// <param name="key">Identifier for the trigger</param>
        /// <param name="level">New level in decibles for the trigger</param>
        public void SetBandLevel(PanelBandKey key, float level)
        {
            // The threshold is always stored. It is sent to the panel only for an enabled band
            // that is not in auto mode.
            lock (BandsInformationLock)
            {
                PanelBandInformation info;
                BandsInformation.TryGetValue(key, out info);
                info.ThresholdLevel = level;
                if (info.TriggerEnabled && !info.AutoMode)
                {
                    Panel.CreateAudioTrigger(key.PanelId, key.FrequencyBand, info.AutoMode, info.ThresholdLevel);
                }
            }
        }

        /// <summary>
        /// Sets the status of a trigger to auto
        /// </summary>
        /// <param name="key">Identifier for the trigger</param>
        /// <param name="enabled">If auto is enabled</param>
        public void SetBandAutoMode(PanelBandKey key, bool enabled)
        {
            // Changing auto mode re-creates an enabled trigger with the stored threshold. A
            // disabled band only records the flag.
            lock (BandsInformationLock)
            {
                PanelBandInformation info;
                BandsInformation.TryGetValue(key, out info);
                info.AutoMode = enabled;
                if (info.TriggerEnabled)
                {
                    Panel.CreateAudioTrigger(key.PanelId, key.FrequencyBand, info.AutoMode, info.ThresholdLevel);
                }
            }
        }

        /// <summary>
        /// Sets the gain level for the audio input
        /// </summary>
        /// <param name="enabled">If the gain should be set to auto</param>
        public void SetGainState(bool enabled)
        {
            // SetAudioGain takes both mode and level, so each gain setter also resends the other's
            // current value.
            AutoGain = enabled;
            Panel.SetAudioGain(enabled, GainLevel);
        }

        /// <summary>
        /// Sets the gain level for the audio input
        /// </summary>
        /// <param name="level">The new level</param>
        public void SetGainLevel(float level)
        {
            GainLevel = level;
            Panel.SetAudioGain(AutoGain, level);
        }

        #endregion

        #region Menu API

        /// <summary>
        /// Gets a list of Trigger Mappings
        /// </summary>
        /// <returns>A list of available mappings</returns>
        [MenuAction("GetAvailableMappings", typeof(MenuItemsHandler))]
        public List<MenuItem> GetAvailableMappings()
        {
            // The mapping name serves as both caption and value; Tag carries the mapping object
            // itself.
            return Triggers.GetMappings().Select(map => new MenuItem(map.Name, string.Empty, map.Name)
            {
                Tag = map
            }).ToList();
        }

        #endregion
        
        #region Controller Serialisation
        /// <summary>
        /// Returns the name of the XmlNode that this controller understands
        /// </summary>
        /// <remarks>The base controller XmlNodeName is 'Controller'</remarks>
        public override string XmlNodeName
        {
            get { return "audioController"; }
        }

        /// <summary>
        /// Loads state from a given XmlNode
        /// </summary>
        /// <param name="node">The node to load from</param>
        /// <param name="titanUpdated">The titan update status</param>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            // Only a node named "audioController" is accepted.
            if (node == null || node.Name != XmlNodeName)
            {
                throw new ApplicationException("Attempt to load a TriggerController from a node that isn't a TriggerController");
            }

            bool errorEncountered = false;

            bool tempBool;
            bool triggersEnabled = false;
            // Every attribute is optional. A missing or unparsable attribute leaves the current
            // value unchanged and sends nothing to the panel.
            XmlNode valueNode = node.SelectSingleNode("@audioTriggersEnabled");
            if (valueNode != null && bool.TryParse(valueNode.Value, out tempBool))
            {
                triggersEnabled = tempBool;
                // This runs before the bands are read, so it only affects bands known before the
                // load. Each loaded band then applies its own TriggerEnabled.
                SetAllAudioTriggersState(triggersEnabled);
            }

            float tempFloat;
            float gainLevel = 0.0f;
            valueNode = node.SelectSingleNode("@gainLevel");
            // Parsed with the invariant culture to match Save, so a value like "1.5" reads the
            // same on any locale.
            if (valueNode != null && float.TryParse(valueNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out tempFloat))
            {
                gainLevel = tempFloat;
                SetGainLevel(gainLevel);
            }

            bool autoGain = true;
            valueNode = node.SelectSingleNode("@autogain");
            if (valueNode != null && bool.TryParse(valueNode.Value, out tempBool))
            {
                autoGain = tempBool;
                SetGainState(autoGain);
            }

            lock (BandsInformationLock)
            {
                // A throwaway instance supplies the element name that band entries are saved
                // under.
                string bandNodeName = new PanelBandInformation().XmlNodeName;
                foreach (XmlNode information in node.SelectNodes(bandNodeName))
                {
                    try
                    {
                        PanelBandInformation info = new PanelBandInformation();
                        info.Load(information);

                        PanelBandInformation current;
                        // An existing entry is updated in place rather than replaced, so its Level
                        // and any outside references are kept. New or updated, the band's trigger
                        // state is then pushed to the panel.
                        if (!BandsInformation.TryGetValue(info.Key, out current))
                        {
                            BandsInformation.Add(info.Key, info);
                        }
                        else
                        {
                            //Let's update the band information
                            current.ThresholdLevel = info.ThresholdLevel;
                            current.AutoMode = info.AutoMode;
                            current.TriggerEnabled = info.TriggerEnabled;
                        }

                        //Let the panel know
                        SetBandState(info.Key, info.TriggerEnabled);
                    }
                    catch (Exception ex)
                    {
                        // A bad band entry is logged and skipped so the remaining bands still
                        // load. The failure is reported once, after the loop.
                        errorEncountered = true;
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
                }
            }

            if (errorEncountered)
            {
                throw new ObvolinLoadShowException("Failed to load one or more Tigger mappings");
            }
        }

        /// <summary>
        /// Saves this controllers state to a given Writer
        /// </summary>
        /// <param name="writer">The writer to save to</param>
        public override void Save(XmlWriter writer)
        {
            // The base controller writes its own output first; this element follows it.
            base.Save(writer);

            writer.WriteStartElement(XmlNodeName);
            writer.WriteAttributeString("audioTriggersEnabled", AudioTriggersEnabled.ToString());
            // The invariant culture keeps the value readable by Load on any locale. Bool.ToString
            // writes "True" or "False", which bool.TryParse accepts.
            writer.WriteAttributeString("gainLevel", GainLevel.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("autogain", AutoGain.ToString());

            lock (BandsInformationLock)
            {
                foreach (PanelBandInformation info in BandsInformation.Values)
                {
                    try
                    {
                        info.Save(writer);
                    }
                    catch (Exception ex)
                    {
                        // A band that fails to save is logged and skipped, and the remaining bands
                        // are still written.
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
                }
            }

            writer.WriteEndElement();
        }
        #endregion
    }
}
