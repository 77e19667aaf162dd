/*
 * Defines the data-contract messages about panel items. Each message carries PanelId, ItemId, an
 * optional DeviceId, a TimeStamp and an Action, and each subclass adds the values for one kind of
 * control: level, integer value, fader, key, LED, wheel, screen or touch. TimeStamp and
 * StartTimeStamp are each written twice: as a TimeSpan under a V2 name and as seconds under the
 * old name. Each Token override fixes the byte layout that is signed; a subclass without one uses
 * its parent's layout, which leaves out that subclass's own fields.
 */
using System;
using System.ComponentModel;

using System.IO;
using System.Runtime.Serialization;

namespace Weltezo.Branolia.UsbExpert
{
	/// <summary>
	/// Base of all panel messages. Token is the byte sequence this class hands to BranoliaSigning,
	/// and subclasses override it to include their own values.
	/// </summary>
	[DataContract]
	class UsbPanelItem : BranoliaSigning
	{
		public UsbPanelItem()
		{
		}
		public UsbPanelItem(int panelId, int itemId)
		{
			this.PanelId = panelId;
			this.ItemId = itemId;
		}

		public UsbPanelItem(int panelId, int itemId, TimeSpan timeStamp)
			: this(panelId, itemId)
		{
			this.TimeStamp = timeStamp;
		}

		/// <summary>
		/// Copies all five base fields; derived copy constructors chain here before copying their
		/// own values.
		/// </summary>
		public UsbPanelItem(UsbPanelItem source)
		{
			this.PanelId = source.PanelId;
			this.DeviceId = source.DeviceId;
			this.ItemId = source.ItemId;
			this.TimeStamp = source.TimeStamp;
			this.Action = source.Action;
		}

		private int deviceId;
		[DataMember, Category("Description")]
		public int DeviceId { get { return deviceId; } set { deviceId = value; } }

		[DataMember]
		[Category("Description")]
		public int PanelId { get; set; }

		[DataMember]
		[Browsable(false)]
		public int ItemId { get; set; }

        /// <summary>
        /// Exposes TimeStamp under the old wire name as seconds, so 1.5 maps to 00:00:01.5. NaN
        /// becomes 0 because TimeSpan.FromSeconds rejects NaN. The serializer orders members
        /// alphabetically, so it reads TimeStamp before TimeStampV2, and when both are present the
        /// V2 value is the one that remains.
        /// </summary>
        [Obsolete]
        [DataMember(Name = "TimeStamp")]
        [Browsable(false)]
        protected double TimeStampDeprecated
        {
            get { return TimeStamp.TotalSeconds; }
            set { TimeStamp = TimeSpan.FromSeconds(Double.IsNaN(value) ? 0.0 : value); }
        }

        [DataMember(Name = "TimeStampV2")]
        [Browsable(false)]
        public TimeSpan TimeStamp { get; set; }

		[DataMember]
		[Browsable(false)]
		public Actions Action { get; set; }

		[Browsable(false)]
		protected override byte[] Token
		{
			get
			{
				// The layout is PanelId (4 bytes), ItemId (4 bytes) and the TimeStamp ticks (8
				// bytes), all little-endian from BinaryWriter: 16 bytes in total. Changing the
				// field order or the types changes every signature.
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(this.PanelId);
				writer.Write(this.ItemId);
				writer.Write(this.TimeStamp.Ticks);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// A DeviceId of 0 counts as unset, so a real device id of 0 cannot be told apart from
		/// "none".
		/// </summary>
		public bool HasDeviceId()
		{
			return DeviceId != 0;
		}

		public enum Actions
		{
			ValueUpdate = 0,
			ManualChange = 1,
			ObjectMove = 2,
			MotorMove = 3,

			TouchDown = 241,
			TouchUp = 242,
		}
	}

	[DataContract]
	class PanelItemLevel : UsbPanelItem
	{
		public PanelItemLevel()
		{

		}
		public PanelItemLevel(int panelId, int itemId, float level)
			: base(panelId, itemId)
		{
			Level = level;
		}
		public PanelItemLevel(PanelItemLevel source)
			: base(source)
		{
			Level = source.Level;
		}

		[DataMember]
		public float Level { get; set; }

		protected override byte[] Token
		{
			get
			{
				// Inserts Level as a 4-byte float between ItemId and the ticks, giving a 20-byte
				// token.
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(this.PanelId);
				writer.Write(this.ItemId);
				writer.Write(this.Level);
				writer.Write(this.TimeStamp.Ticks);
				return stream.ToArray();
			}
		}
	}

	[DataContract]
	class PanelItemValue : UsbPanelItem, IPanelItemValue
	{
		public PanelItemValue()
		{
		}
		public PanelItemValue(int panelId, int itemId, int value)
			: base(panelId, itemId)
		{
			this.Value = value;
		}
		public PanelItemValue(int panelId, int itemId, int value, TimeSpan timeStamp)
			: base(panelId, itemId, timeStamp)
		{
			this.Value = value;
		}
		public PanelItemValue(PanelItemValue source)
			: base(source)
		{
			this.Value = source.Value;
		}

		[DataMember]
		public int Value { get; set; }

		protected override byte[] Token
		{
			get
			{
				// Unlike the base, this writes the time as TotalSeconds in an 8-byte double rather
				// than as ticks, giving 20 bytes with Value. FaderValue, LedColour,
				// WheelVelocityValue and the other subclasses inherit this layout, so their extra
				// fields are not part of the token.
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(this.PanelId);
				writer.Write(this.ItemId);
				writer.Write(this.Value);
				writer.Write(this.TimeStamp.TotalSeconds);
				return stream.ToArray();
			}
		}
	}

	[DataContract]
	class PanelItemVector : PanelItemValue
	{
		public PanelItemVector()
		{ }
		public PanelItemVector(int panelId, int itemId, int value)
			: base(panelId, itemId, value)
		{ }
		public PanelItemVector(PanelItemVector source)
            : base(source)
		{
			StartLevel = source.StartLevel;
			StartTimeStamp = source.StartTimeStamp;
		}

		/// <summary>
		/// A start of -1 means no start level has been recorded.
		/// </summary>
		private int startLevel = -1;
        [DataMember]
		public int StartLevel { get { return startLevel; } set { startLevel = value; } }

		private TimeSpan startTimeStamp = TimeSpan.Zero;
        
        /// <summary>
        /// Same mapping as TimeStampDeprecated: seconds on the old wire name, with NaN read as 0.
        /// </summary>
        [DataMember(Name = "StartTimeStamp")]
        [Obsolete]
        protected double StartTimeStampDeprecated
        {
            get { return startTimeStamp.TotalSeconds; }
            set { startTimeStamp = TimeSpan.FromSeconds(Double.IsNaN(value) ? 0d : value); }
        }

        [DataMember(Name = "StartTimeStampV2")]
		public TimeSpan StartTimeStamp { get { return startTimeStamp; } set { startTimeStamp = value; } }

		/// <summary>
		/// True when the movement runs downward, from a higher StartLevel to the current Value.
		/// With the default StartLevel of -1 it is false for any Value of -1 or above.
		/// </summary>
		public bool IsNegative()
		{
			return StartLevel > this.Value;
		}
		/// <summary>
		/// Asks whether level reverses the current direction. With StartLevel 100 and Value 40 the
		/// movement is downward, so level 50 returns true. With StartLevel 10 and Value 40 it is
		/// upward, so level 30 returns true. A level equal to Value returns false in both cases.
		/// </summary>
		public bool IsDirectionChange(float level)
		{
			if (this.IsNegative())
				return this.Value < level;
			return this.Value > level;
		}
	}

	[DataContract]
	class FaderValue : PanelItemVector
	{
		public FaderValue()
		{}
		public FaderValue(FaderValue source)
            : base(source)
		{
			Speed = source.Speed;
		}
		public FaderValue(int panelId, int itemId, int value)
			: base(panelId, itemId, value)
		{
		}

		private int speed;
		[DataMember]
		public int Speed { get { return speed; } set { speed = value; } }
	}

	[DataContract]
	class KeyValue : PanelItemValue
	{
		public KeyValue()
		{}
		public KeyValue(int panelId, int itemId, int value)
			: base(panelId, itemId, value)
		{
		}
	}

	[DataContract]
	class LedColour : PanelItemValue
	{
		public LedColour()
		{ }
		/// <summary>
		/// The alpha byte is stored as the inherited Value. White is not set here and stays 0.
		/// </summary>
		public LedColour(int panelId, int itemId, byte alpha, byte red, byte green, byte blue)
			: base(panelId, itemId, alpha)
		{
			this.Red = red;
			this.Green = green;
			this.Blue = blue;
		}

		private byte red;
		[DataMember]
		public byte Red { get { return red; } set { red = value; } }

		private byte green;
		[DataMember]
		public byte Green { get { return green; } set { green = value; } }

		private byte blue;
		[DataMember]
		public byte Blue { get { return blue; } set { blue = value; } }

		private byte white;
		[DataMember]
		public byte White { get { return white; } set { white = value; } }
	}

	[DataContract]
	class LedValue : PanelItemValue
	{
		public LedValue()
		{}
		public LedValue(int panelId, int itemId, int value)
			: base(panelId, itemId, value)
		{
		}
	}

	[DataContract]
	class RollerValue : PanelItemValue
	{
		public RollerValue()
		{}
		public RollerValue(int panelId, int itemId, int value)
			: base(panelId, itemId, value)
		{
		}
	}

	[DataContract]
	class ScreenStrobe : UsbPanelItem
	{
		public ScreenStrobe()
		{}
		public ScreenStrobe(int panelId, int itemId, StrobeStates state)
			: base(panelId, itemId)
		{
			this.Strobe = state;
		}

		[DataMember]
		public StrobeStates Strobe { get; set; }
	}

	[DataContract]
	class ScreenImage : UsbPanelItem
	{
		public ScreenImage()
		{}
		public ScreenImage(int panelId, int itemId, BranoliaBitmap image)
			: base(panelId, itemId)
		{
			this.Image = image;
		}

		[DataMember]
		public int LayerIndex { get; set; }

		[DataMember]
		public BranoliaBitmap Image { get; set; }
	}

	[DataContract]
	class ScreenProperties : UsbPanelItem
	{
		public ScreenProperties()
		{
		}
		public ScreenProperties(ScreenProperties source)
			: base(source)
		{
			this.Index = source.Index;
			this.Roles = source.Roles;
			this.Width = source.Width;
			this.Height = source.Height;
			this.Brightness = source.Brightness;
			this.Contrast = source.Contrast;
			this.LampIntensity = source.LampIntensity;
			this.LayerCount = source.LayerCount;
		}

		[DataMember]
		public int Index { get; set; }

		[DataMember]
		public PanelRoles Roles { get; set; }

		[DataMember]
		public int Width { get; set; }

		[DataMember]
		public int Height { get; set; }

		[DataMember]
		public float Brightness { get; set; }

		[DataMember]
		public float Contrast { get; set; }

		[DataMember]
		public float LampIntensity { get; set; }

		[DataMember]
		public int LayerCount { get; set; }

		public override string ToString()
		{
			// For example, Index 2 gives "Screen 2".
			return string.Format("Screen {0}", Index);
		}
	}

	class TouchValue : UsbPanelItem
	{
		public int FingerId { get; set; }

		public TouchOperation Operation { get; set; }

		public int PositionX { get; set; }
		public int PositionY { get; set; }

		public enum TouchOperation
		{
			None = 0,
			TouchDown = 1,
			TouchUp = 2,
			Drag = 3
		}
	}

	[DataContract]
	class WheelValue : PanelItemValue
	{
		public WheelValue()
		{
		}
		public WheelValue(int panelId, int itemId, int value, TimeSpan timeStamp)
			: base(panelId, itemId, value, timeStamp)
		{
		}
	}

	[DataContract]
	class WheelVelocityValue : PanelItemValue
	{
		public WheelVelocityValue()
		{
		}
		/// <summary>
		/// Value is fixed at 0, and velocity and duration are floats. The inherited token therefore
		/// signs a Value of 0 and neither of these two fields.
		/// </summary>
		public WheelVelocityValue(int panelId, int itemId, float velocity, float duration)
			: base(panelId, itemId, 0)
		{
			Velocity = velocity;
			Duration = duration;
		}

		[DataMember]
		public float Velocity { get; set; }

		[DataMember]
		public float Duration { get; set; }
	}
}
