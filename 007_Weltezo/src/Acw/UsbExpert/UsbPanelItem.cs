using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Weltezo.Acw.UsbExpert
{
	/// <summary>
	/// Base of every panel item; identifies the item by panel and item id and can be signed.
	/// </summary>
	[DataContract]
	public class UsbPanelItem : AcwSigning
	{
		int deviceId = 0;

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
			TimeStamp = timeStamp;
		}

		/// <summary>
		/// Signature is not copied, so a copy must be signed again.
		/// </summary>
		public UsbPanelItem(UsbPanelItem source)
		{
			this.PanelId = source.PanelId;
			this.DeviceId = source.DeviceId;
			this.ItemId = source.ItemId;
			this.TimeStamp = source.TimeStamp;
			this.Action = source.Action;
		}

		/// <summary>
		/// Gets/sets the unique ID applied to the handle of the panel.
		/// </summary>
		[DataMember]
		[Category("Description")]
		public int DeviceId
		{
			get { return deviceId; }
			set { deviceId = value; }
		}

		/// <summary>
		/// Gets/sets the handle ID of the panel.
		/// </summary>
		[DataMember]
		[Category("Description")]
		public int PanelId { get; set; }

		/// <summary>
		/// Gets/sets the resource ID of this item to perform operation on.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public int ItemId { get; set; }


		/// <summary>
		/// Gets/sets the timestamp from the panel.
		/// </summary>
		[DataMember(Name = "TimeStamp")]
		[Obsolete]
		[Browsable(false)]
		protected double TimeStampDeprecated
		{
			get { return TimeStamp.TotalSeconds; }
			set { TimeStamp = TimeSpan.FromSeconds(double.IsNaN(value) ? 0 : value); }
		}

		/// <summary>
		/// Gets/sets the timestamp from the panel as number of ticks.
		/// </summary>
		[DataMember(Name = "TimeStampV2")]
		[Browsable(false)]
		public TimeSpan TimeStamp { get; set; }

		/// <summary>
		/// Gets/sets the action to perform on receipt or send.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public Actions Action { get; set; }

		/// <summary>
		/// Gets/sets a value indicating whether the panel has a device ID assigned.
		/// </summary>
		/// <returns>true if the panel has a device ID.</returns>
		public Boolean HasDeviceId()
		{
			return (DeviceId != 0);
		}


		/// <summary>
		/// Represents the possible values held in the Action property.
		/// </summary>
		/// <remarks>These values are subject to change and will never be END-USER functions.</remarks>
		public enum Actions
		{
			/// <summary>
			/// No action; simple value update.
			/// </summary>
			ValueUpdate = 0,

			/// <summary>
			/// Indicates user is changing the value.
			/// </summary>
			ManualChange = 1,

			/// <summary>
			/// The user is moving the OSD window.
			/// </summary>
			ObjectMove = 2,

			/// <summary>
			/// The user is manually moving a motor fader.
			/// </summary>
			MotorMove = 3,

			/// <summary>
			/// A key on the item (a wheel's push) has been pressed.
			/// </summary>
			KeyActionDown = 4,

			/// <summary>
			/// A key on the item has been released.
			/// </summary>
			KeyActionUp = 5,

			/// <summary>
			/// A reading taken while the item settles; it records the level and changes nothing.
			/// </summary>
			SlowReading = 6,

			/// <summary>
			/// The first reading of an item that has not been initialised.
			/// </summary>
			Unitialised = 7,

			/// <summary>
			/// A touch panel has been touched.
			/// </summary>
			TouchDown = 241,

			/// <summary>
			/// A touch panel has been released.
			/// </summary>
			TouchUp = 242,
		}


		/// <summary>
		/// The signed bytes are PanelId, ItemId and TimeStamp ticks, 16 bytes in all; any other
		/// field may change without invalidating the signature.
		/// </summary>
		[Browsable(false)]
		protected override byte[] Token
		{
			get
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
				bw.Write(this.PanelId);
				bw.Write(this.ItemId);
				bw.Write(this.TimeStamp.Ticks);

				return ms.ToArray();
			}
		}
	}
}
