using System;
using System.IO;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan.Timeline
{
    /// <summary>
    /// What a timeline trigger does when the timeline reaches it: an engine command for the item
    /// with this Id (for example WaitForGo on a timeline). The playback actions below add their
    /// own settings. Stored in the show database as the blob Write gives and Read takes back.
    /// </summary>
    public class TimelineActionInfo : EffectInfoBase
    {
        public const string ItemTypeId = "TimelineAction";

        [MenuProperty("Command")]
        private readonly MenuProperty<AcwEngineQueueCommands> command = new MenuProperty<AcwEngineQueueCommands>(default(AcwEngineQueueCommands)) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public AcwEngineQueueCommands Command
        {
            get => command.Value;
            set => command.Value = value;
        }

        /// <summary>
        /// Writes the type, the id and the command, then the settings of the action's kind.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(TypeId);
            writer.Write(Id);
            writer.Write((int)Command);
            WriteSettings(writer);
        }

        /// <summary>
        /// Reads an action as Write wrote it, as the kind named at its start.
        /// </summary>
        public static TimelineActionInfo Read(BinaryReader reader)
        {
            var action = (TimelineActionInfo)EffectInfoFactory.CreateInfoObject(reader.ReadString());
            action.Id = reader.ReadInt32();
            action.Command = (AcwEngineQueueCommands)reader.ReadInt32();
            action.ReadSettings(reader);
            return action;
        }

        protected virtual void WriteSettings(BinaryWriter writer)
        {
        }

        protected virtual void ReadSettings(BinaryReader reader)
        {
        }
    }

    /// <summary>
    /// Fires a playback at a level; CalculatedDelayTime is when, after the trigger, the fire
    /// takes effect.
    /// </summary>
    public class FirePlaybackActionInfo : TimelineActionInfo
    {
        public new const string ItemTypeId = "FirePlaybackAction";

        [MenuProperty("Level")]
        private readonly MenuProperty<double> level = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("CalculatedDelayTime")]
        private readonly MenuProperty<TimeSpan> calculatedDelayTime = new MenuProperty<TimeSpan>(TimeSpan.Zero) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Level
        {
            get => level.Value;
            set => level.Value = value;
        }

        public TimeSpan CalculatedDelayTime
        {
            get => calculatedDelayTime.Value;
            set => calculatedDelayTime.Value = value;
        }

        protected override void WriteSettings(BinaryWriter writer)
        {
            writer.Write(Level);
            writer.Write(CalculatedDelayTime.Ticks);
        }

        protected override void ReadSettings(BinaryReader reader)
        {
            Level = reader.ReadDouble();
            CalculatedDelayTime = TimeSpan.FromTicks(reader.ReadInt64());
        }
    }

    /// <summary>
    /// Kills a playback.
    /// </summary>
    public class KillPlaybackActionInfo : TimelineActionInfo
    {
        public new const string ItemTypeId = "KillPlaybackAction";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// Releases a playback.
    /// </summary>
    public class ReleasePlaybackActionInfo : TimelineActionInfo
    {
        public new const string ItemTypeId = "ReleasePlaybackAction";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// Preloads a playback.
    /// </summary>
    public class PreloadPlaybackActionInfo : TimelineActionInfo
    {
        public new const string ItemTypeId = "PreloadPlaybackAction";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
