namespace Weltezo.VirtualPanel
{
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml;
	using global::VirtualPanel.Controllers;
	using Weltezo.VirtualPanel.Exceptions;

	/// <summary>
	/// A console panel on screen, built from the root element of a panel definition file:
	/// &lt;Panel id name width height&gt; holding &lt;Button&gt; and &lt;Roller&gt; elements placed at x, y.
	/// Buttons and rollers are bound to the panel controller by their name, in place of the panel bound before, once
	/// the whole definition has been read: a refused definition leaves that panel's bindings as they were.
	/// </summary>
	public class PanelBase : UserControl
	{
		public PanelBase( XmlNode panelNode )
		{
			if( panelNode == null || panelNode.Name != "Panel" )
			{
				throw new PanelLayoutException();
			}
			PanelId = Number( panelNode, "id", null );
			PanelName = Read( panelNode, "name", "Panel " + PanelId );
			Size = new Size( Number( panelNode, "width", 400 ), Number( panelNode, "height", 200 ) );
			BackColor = Color.FromArgb( 216, 216, 216 );

			var controller = VirtualPanelController.GetInstance();
			foreach( XmlNode node in panelNode.SelectNodes( "Button|Roller" ) )
			{
				Control control;
				string name = Read( node, "name", node.Name + Controls.Count );
				if( node.Name == "Button" )
				{
					var button = new ButtonControl( PanelId, PanelName, Number( node, "id", null ), Read( node, "type", "key" ), Read( node, "text", "" ),
						Read( node, "colour", "#FFFFFF" ), Read( node, "fontsize", "8" ), Number( node, "led", 0 ), Read( node, "ledtype", "" ), Read( node, "ledpos", "Top" ),
						Read( node, "binaryled", "true" ) == "true" );
					button.Name = name;
					control = button;
				}
				else
				{
					// A roller without an id is its panel's wheel by its place among the rollers.
					control = new RollerControl( PanelId, Number( node, "id", Controls.OfType<RollerControl>().Count() + 1 ) ) { Name = name };
				}
				control.Bounds = new Rectangle( Number( node, "x", null ), Number( node, "y", null ), Number( node, "width", 48 ), Number( node, "height", 48 ) );
				Controls.Add( control );
			}
			controller.ClearAll();
			foreach( Control control in Controls )
			{
				if( control is RollerControl )
				{
					controller.BindRoller( (RollerControl)control, control.Name );
				}
				else
				{
					controller.BindButton( control.Name, (ButtonControl)control );
				}
			}
		}

		public int PanelId { get; }

		public string PanelName { get; }

		private static string Read( XmlNode node, string name, string fallback )
		{
			return node.Attributes[name]?.Value ?? fallback;
		}

		/// <summary>
		/// A whole number attribute; a missing one takes the fallback, or is a layout error where there is none.
		/// </summary>
		private static int Number( XmlNode node, string name, int? fallback )
		{
			string text = node.Attributes[name]?.Value;
			int value;
			if( text == null && fallback.HasValue )
			{
				return fallback.Value;
			}
			if( !int.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) )
			{
				throw new PanelLayoutException();
			}
			return value;
		}
	}
}
