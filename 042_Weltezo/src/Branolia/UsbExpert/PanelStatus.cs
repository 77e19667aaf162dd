/*
 * A status report for a panel: a PanelState value, a text message and the panel's name, added to
 * the inherited routing fields.
 */
using System.Runtime.Serialization;

namespace Weltezo.Branolia.UsbExpert
{
	[DataContract]
	class PanelStatus : UsbPanelItem
	{
		/// <summary>
		/// PanelId and ItemId stay 0 with this constructor.
		/// </summary>
		public PanelStatus(PanelState state, string message)
		{
			this.State = state;
			this.Message = message;
		}
		public PanelStatus(int panelId, int itemId, string panelName, PanelState state, string message)
		{
			this.PanelId = panelId;
			this.ItemId = itemId;
			this.PanelName = panelName;
			this.State = state;
			this.Message = message;
		}
		/// <summary>
		/// Copies only the name, state and message. Because base(source) is not called, PanelId,
		/// ItemId, DeviceId and TimeStamp keep their defaults.
		/// </summary>
		public PanelStatus(PanelStatus source)
		{
			this.PanelName = source.PanelName;
			this.State = source.State;
			this.Message = source.Message;
		}

		private string panelName = string.Empty;
		[DataMember]
		public string PanelName { get { return panelName; } set { panelName = value; } }

		private PanelState state;
		[DataMember]
		public PanelState State { get { return state; } set { state = value; } }

		private string message = string.Empty;
		[DataMember]
		public string Message { get { return message; } set { message = value; } }
	}
}
