namespace Weltezo.VirtualPanel
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Xml;
	using System.Windows.Forms;
	using UsbBridge;
	using VirtualPanel.Controllers;

	/// <summary>
	/// Main application window
	/// Manages the PanelBase derived panels
	/// </summary>
	public partial class MainForm : Form
	{
		#region Fields
		private Splash _splash;
		private UsbPanelBridge _bridge;
		private VirtualPanelController _controller;
		private Timer _refreshTimer;
		private Options _options;
		private About _about;
		private string _lastPanelFile;
		private PanelBase _panel;
		private string _panelFile;
		private XmlDocument _panelDocument;
		private XmlNode _rootNode;
		private bool _isClosing;
		private bool _isLoaded;
		private IContainer components;
		private MenuStrip _menuStrip;
		private ToolStripMenuItem _fileMenuItem;
		private ToolStripMenuItem _toolsMenuItem;
		private Panel _panelHost;
		private ToolStripMenuItem _openMenuItem;
		private ToolStripMenuItem _optionsMenuItem;
		private ToolStripMenuItem _aboutMenuItem;
		private ToolStripMenuItem _editMenuItem;
		private ToolStripSeparator _menuSeparator;
		private ToolStripMenuItem _resizeMenuItem;
		private ToolStripMenuItem _exitMenuItem;
		#endregion

		#region Application Interface
		public PanelBase Panel
		{
			get
			{
				return null;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Main form constructor. Creates the GUI, form controller and then loads the last, or default, console configuration
		/// </summary>
		public MainForm()
		{

			// The designer-created controls used below, such as the menu strip, come from this
			// call, so it has to run before them.
			this.InitializeComponent();

			// Create device form controller
			_bridge = UsbPanelBridge.GetInstance();

			// Show splash screen
			_splash = new Splash();
			// Application.Run has not started the message loop yet, so Update forces the splash to
			// paint now instead of after the constructor has finished loading the panel.
			_splash.Show();
			_splash.Update();

			_menuStrip.BackColor = SystemColors.MenuBar;
			BackColor = Color.FromArgb(216, 216, 216);


			// Create options and about dialogs
			_options = new Options();
			_about = new About();

			CenterToScreen();

			_lastPanelFile = GetLastPanelFile();

			// A null or empty name means no earlier panel file is known, and the default layout is
			// loaded instead.
			if( !string.IsNullOrEmpty( _lastPanelFile ) )
			{
				LoadPanel( _lastPanelFile );
			}
			else
			{
				LoadDefaultPanel();
			}
		}
		#endregion

		#region Methods
		private string GetLastPanelFile()
		{
			return null;
		}

		private void SetLastPanelFile( string fileName )
		{
		}

		private void LoadDefaultPanel()
		{
		}

		private void LoadPanel( string fileName )
		{
		}
		#endregion

		#region Menu item event handlers
		private void OnOpenClick( object sender, EventArgs e )
		{
		}

		private void OnOptionsClick( object sender, EventArgs e )
		{
		}

		private void OnAboutClick( object sender, EventArgs e )
		{
		}

		private void OnEditClick( object sender, EventArgs e )
		{
		}

		private void OnResizeClick( object sender, EventArgs e )
		{
		}

		public void OpenLoadDialogue()
		{
		}
		#endregion

		#region Overrides
		private void OnPanelKeyDown( object sender, KeyEventArgs e )
		{
		}

		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			return true;
		}

		private void OnFormKeyDown( object sender, KeyEventArgs e )
		{
		}
		#endregion

		#region UI Event handlers
		private void OnFormActivated( object sender, EventArgs e )
		{
		}

		private void OnFormDeactivate( object sender, EventArgs e ) { }

		private void OnFormShown( object sender, EventArgs e )
		{
		}

		private void OnVisibleChanged( object sender, EventArgs e )
		{
		}

		private void ShutDown()
		{
		}

		private void OnMouseEnterForm( object sender, EventArgs e )
		{
		}

		private void OnExitClick( object sender, EventArgs e )
		{
		}

		private void OnFormClosing( object sender, FormClosingEventArgs e )
		{
		}

		private void OnResetClick( object sender, EventArgs e )
		{
		}

		private void OnMenuOpening( object sender, EventArgs e )
		{
		}

		private void OpenConfigureDialogue()
		{
		}
		#endregion

		#region Dispose methods
		protected override void Dispose(bool disposing)
		{
		}
		#endregion
	}
}
