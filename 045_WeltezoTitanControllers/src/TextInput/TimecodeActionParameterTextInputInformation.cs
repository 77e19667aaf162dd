/*
 * Timecode input bound to an ActionParameter of a caption. WireUpEvents resolves the parameter
 * from the caption's bound property and turns its value changes into OnUpdated. Time reads the
 * parameter's value, and Text writes parsed text back into it using the current value's frame
 * rate. Dispose unwires the events before the base class disposes.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;

namespace Weltezo.Titan.Controllers.TextInput
{
	public class TimecodeActionParameterTextInputInformation : TimecodeTextInputInformation, IActionParameterTextInputInformation
	{
		protected readonly MenuCaption caption;
		protected ActionParameter client;

		public  TimecodeActionParameterTextInputInformation(MenuCaption caption)
		{
			this.caption = caption;
		}

		public string GetClientPropertyId()
		{
			// Gives an empty string until WireUpEvents has resolved a client.
			return client != null ? client.Id : string.Empty;
		}

		public override void WireUpEvents()
		{
			client = ((ActionProvider)caption).GetProperty(caption.TextInputBoundProperty);
			client.ValueChanged += client_ValueChanged;
		}

		public override void UnWireEvents()
		{
			if (client != null)
			{
				client.ValueChanged -= client_ValueChanged;
				client = null;
			}
		}

		private void client_ValueChanged(object sender, System.EventArgs e)
		{
			OnUpdated();
		}

		public override TimecodeTime Time
		{
			get
			{
				// Zero when nothing is wired; with a client whose value is not a TimecodeTime, the
				// as-cast gives null.
				if (client == null) return TimecodeTime.Zero;
				return client.Value as TimecodeTime;
			}
		}

		public override string Text
		{
			get
			{
				return Time.ToString();
			}
			set
			{
				// Parsing uses the frame rate of the current Time and needs a wired client to
				// store the result.
				client.Value = TimecodeTime.Parse(value, Time.FrameRate);
			}
		}

		public override void Dispose()
		{
			UnWireEvents();
			base.Dispose();
		}
	}
}
