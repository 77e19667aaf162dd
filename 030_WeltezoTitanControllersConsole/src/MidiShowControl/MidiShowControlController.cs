/*
 * Controller that turns MIDI Show Control messages arriving as MIDI triggers into playback
 * actions. ProcessMidi, exposed as a menu action, keeps only SysEx commands, rebuilds the full
 * SysEx bytes and parses them as an MSC message. It drops any message not addressed to this
 * controller's device ID or the all-call ID. ProcessMscMessage then dispatches Go, Stop, Resume,
 * Load, GoOff, AllOff and Reset. The per-cue-list commands resolve their target from the message's
 * cue list number, fall back to the connected handle, and act through the playback controller. The
 * device ID is a distributed property clamped to 0–111.
 */
using System;
using System.Globalization;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw;
using Weltezo.Acw.UsbExpert;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Triggers;
using Weltezo.Titan;
using Weltezo.Titan.Controllers.Console.Triggers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Midi.MidiShowControl;
using Midi.Encoder;
using Midi;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Console.MidiShowControl
{
    [MenuProvider("MidiShowControl")]
    public class MidiShowControlController : DistributedController
    {
        PlaybackController playbackController;
        ConnectedHandleController connectedHandleCtrl;

        [MenuProperty("DeviceID", false)]
        private readonly DistributedProperty<int> deviceID = new DistributedProperty<int>
        (
            0
        );

        public MidiShowControlController(PlaybackController playbackController, DistributedPropertiesController distributedProperties, ConnectedHandleController connected)
        {
        	this.playbackController = playbackController;
        	this.connectedHandleCtrl = connected;
        	
            // The field is rebuilt here so the property carries CoercDeviceID as its coercion
            // handler; the instance from the field initializer has none.
            deviceID = new DistributedProperty<int>(0,
                new MenuProperty.CoercionHandler<int>(CoercDeviceID),
                null
            );
            deviceID.DisplayName = "Device ID";
            deviceID.DefaultValue = 0;

            // Registration comes after deviceID has its coercion handler, display name and
            // default, so the property is complete when providers and distributed properties see
            // it.
            this.RegisterInterfaces();
            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }
        
        
        public int DeviceID
        {
            get
            {
                return deviceID.Value;
            }
            set
            {
                deviceID.Value = value;
            }
        }
        
        public int CoercDeviceID(int value)
        {
            // Clamps to the range 0 to 111: 200 becomes 111, -5 becomes 0 and 42 is unchanged.
            return Math.Min(111, Math.Max(value, 0));
        }
        
        [MenuAction("ProcessMidi", typeof(System.Action<TriggerEventArgs>), null, false)]
        public void ProcessMidi(TriggerEventArgs args)
        {
            Weltezo.Acw.UsbExpert.Midi.MidiCommand command = ((MidiTriggerEventArgs)args).RawData;
            
            if(command == null || command.Command != Weltezo.Acw.UsbExpert.Midi.MidiCommands.SystemExclusive)
            {
                // ignore anything that is not midi SysEx
                return;
            }            

            // Index 0 is kept for the prefix and the data fills indexes 1 to Length, which leaves
            // the final byte at zero.
            byte[] data = new byte[command.Data.Length + 2];
            
            // The first byte is 0xF0 - SysEx
            data[0] = 0xF0;
                                            
            // The message is ether the whole message or a section of it, copy the lot.
            Array.Copy(command.Data, 0, data, 1, command.Data.Length);

            MidiMessage message;
                                        
            if (!MidiMessageBuilder.TryBuildSystemExclusive(data, 1, out message) || message is MscMessage == false)
            {
                // Invalid message, ignore.
                return;
            }
            
            MscMessage mscMessage = message as MscMessage;
            
            if (mscMessage == null)
            {
                // Not valid
                return;
            }
            
            // 127 is the Show Control all-call device ID, so such messages are accepted whatever
            // DeviceID is; any other ID must match exactly.
            if(mscMessage.DeviceId != 127 && mscMessage.DeviceId != DeviceID)
            {
                // Not for us.
                return;                
            }
            
            ProcessMscMessage(message as MscMessage);
        }
        
        private void ProcessMscMessage(MscMessage message)
        {
            // Commands not listed here are ignored. AllOff and Reset both release all playbacks
            // and differ only in the useTime flag passed on.
            switch (message.ShowControlCommand)
            {
                case MscCommand.Go:
                    Go(message);
                    break;

                case MscCommand.Stop:
                    Stop(message);
                    break;

                case MscCommand.Resume:
                    Resume(message);
                    break;

                case MscCommand.Load:
                    Load(message);
                    break;

                case MscCommand.AllOff:
                    AllOff(false);
                    break;

                case MscCommand.Reset:
                    AllOff(true);
                    break;

                case MscCommand.GoOff:
                    GoOff(message);
                    break;
            }
        }

        private Handle LookupCueListHandle(MscMessage command)
        {
            // With no cue list in the message, the connected handle is used, but only if it is a
            // CueListHandle. Otherwise the cast yields null and the caller does nothing.
            if(string.IsNullOrEmpty(command.CueList))
            {
                return connectedHandleCtrl.ConnectedHandle as CueListHandle;
            }
            
            // Otherwise the cue list text is parsed as a user number and the playback controller
            // resolves it. Callers skip the command whenever the resulting handle is null.
            return playbackController.GetHandleFromUserNumber(AcwUserNumber.Parse(command.CueList));
        }

        private bool TryParseCueNumber(MscMessage command, out float cueNumber)
        {
            if(string.IsNullOrEmpty(command.CueNumber))
            {
                cueNumber = -1;
                return false;
            }            
            
            // Invariant culture means "1.5" parses as 1.5 whatever the system locale is. An empty
            // cue number returns false with -1.
            return float.TryParse(command.CueNumber, NumberStyles.Any, CultureInfo.InvariantCulture, out cueNumber);
        }
        
        public void Go(MscMessage command)
        {
            Handle handle = LookupCueListHandle(command);
            
            if (handle != null)
            {
                float cue;
                
                // A cue number that parses but cannot be set as the next step cancels the Go. A
                // missing or unparsable cue number skips this check, and the cue list is played
                // without changing its next step.
                if(TryParseCueNumber(command, out cue) && !playbackController.CueLists.TrySetNextStep(handle, cue))
                {
                    return;
                }

                playbackController.CueLists.PlayPlayback(handle);
            }
        }

        public void Stop(MscMessage command)
        {
            Handle handle = LookupCueListHandle(command);
            
            if (handle != null)
            {
                // Stop maps to a pause of the cue list, not a release.
                playbackController.CueLists.PausePlayback(handle, false);
            }
        }

        public void Resume(MscMessage command)
        {
            Handle handle = LookupCueListHandle(command);
            
            if (handle != null)
            {
                playbackController.CueLists.Resume(handle, -1f);
            }
        }

        public void Load(MscMessage command)
        {
            Handle handle = LookupCueListHandle(command);
            
            if (handle != null)
            {
                float cue;
                
                if(TryParseCueNumber(command, out cue) && !playbackController.CueLists.TrySetNextStep(handle, cue))
                {
                    return;
                }
                
                // Load applies the same cue-number rule as Go, but instead of playing it sets the
                // playback level absolutely to 1.
                playbackController.SetPlaybackLevel(handle, LevelAdjust.Absolute(1));
            }
        }

        public void AllOff(bool useTime)
        {
            // Releases all playbacks with a zero time span; useTime is false for AllOff and true
            // for Reset.
            playbackController.ReleaseAllPlaybacks(AcwTimeSpan.Zero, useTime, true);            
        }

        public void GoOff(MscMessage command)
        {
            Handle handle = LookupCueListHandle(command);
            
            if (handle != null)
            {
                // GoOff releases only the resolved cue list, with a zero time span.
                playbackController.ReleasePlayback(handle, AcwTimeSpan.Zero, true);
            }
        }

        public override string XmlNodeName
        {
            get { return "midiShowControl"; }
        }
    }
}
