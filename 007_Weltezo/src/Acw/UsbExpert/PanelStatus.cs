/*
 * Message carrying a panel's new state, with the panel name and a text message.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
	/// <summary>
	/// Represents a panel status change.
	/// </summary>
	[DataContract]
	public class PanelStatus : UsbPanelItem
	{
		PanelState state;
		string panelName = string.Empty;
		string message = string.Empty;

		/// <summary>
		/// PanelId, ItemId and DeviceId stay 0 here.
		/// </summary>
		public PanelStatus(PanelState state, string message)
		{
			State = state;
			Message = message;
		}

		public PanelStatus(int panelId, int itemId, string panelName, PanelState state, string message)
		{
			this.PanelId = panelId;
			this.ItemId = itemId;
			PanelName = panelName;
			State = state;
			Message = message;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public PanelStatus(PanelStatus source)
			: base(source)
		{
			PanelName = source.PanelName;
			State = source.State;
			Message = source.Message;
		}


		[DataMember]
		public string PanelName
		{
			get { return panelName; }
			set { panelName = value; }
		}

		[DataMember]
		public PanelState State
		{
			get { return state; }
			set { state = value; }
		}

		[DataMember]
		public string Message
		{
			get { return message; }
			set { message = value; }
		}
	}
}
