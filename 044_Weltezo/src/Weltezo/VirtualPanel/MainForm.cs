/*
 * The main window hosts one PanelBase, built from an XML panel definition file. It loads the file
 * it last loaded successfully, whose path it keeps in the user's registry, or otherwise
 * VirtualPanel.xml from the program's folder. A splash screen shows during construction and closes
 * once the window is shown, and only then does the bridge connect. On closing, the window
 * placement is saved to user settings and the bridge disconnects. F5, window activation and the
 * Reset menu item refresh the controller and bridge.
 */
namespace Weltezo.VirtualPanel
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Xml;
	using System.Windows.Forms;
	using UsbBridge;
	using Weltezo.VirtualPanel.Exceptions;
	using global::VirtualPanel.Controllers;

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
				return _panel;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Main form constructor. Creates the GUI, form controller and then loads the last, or default, console configuration
		/// </summary>
		public MainForm()
		{

			// Controls must exist before the panel is loaded, because LoadPanel adds it to the
			// panel host and resizes to the menu strip.
			this.InitializeComponent();

			// Create device form controller
			_bridge = UsbPanelBridge.GetInstance();
			_controller = VirtualPanelController.GetInstance();

			// Show splash screen
			_splash = new Splash();
			_splash.Show();
			// Update paints the splash now, since the panel load below runs on this thread before
			// the message loop starts.
			_splash.Update();

			_menuStrip.BackColor = SystemColors.MenuBar;
			BackColor = Color.FromArgb(216, 216, 216);


			// Create options and about dialogs
			_options = new Options();
			_about = new About();

			CenterToScreen();

			_lastPanelFile = GetLastPanelFile();

			// A registry value that is missing or not a string comes back as null, and the default
			// panel is loaded instead.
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
			return Application.UserAppDataRegistry.GetValue( "LastPanelFile" ) as string;
		}

		private void SetLastPanelFile( string fileName )
		{
			Application.UserAppDataRegistry.SetValue( "LastPanelFile", fileName );
		}

		private void LoadDefaultPanel()
		{
			// The plain panel definition that ships beside the program.
			LoadPanel( Path.Combine( Application.StartupPath, "VirtualPanel.xml" ) );
		}

		/// <summary>
		/// The new panel is fully built before the old one is touched, so an invalid file only
		/// shows a warning and leaves the current panel and stored last file as they were.
		/// </summary>
		private void LoadPanel( string fileName )
		{
			var info = new PanelDefinitionInfo();
			info.LoadXml( fileName );
			PanelBase panel;
			try
			{
				if( !info.Valid )
				{
					throw new PanelLayoutException();
				}
				// With no resolver, the document loads without fetching any external DTD or entity
				// the file refers to.
				_panelDocument = new XmlDocument { XmlResolver = null };
				_panelDocument.Load( fileName );
				_rootNode = _panelDocument.DocumentElement;
				panel = new PanelBase( _rootNode );
			}
			catch( PanelLayoutException )
			{
				MessageBox.Show( this, fileName + " is not a panel definition.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			if( _panel != null )
			{
				_panelHost.Controls.Remove( _panel );
				_panel.Dispose();
			}
			_panel = panel;
			_panelHost.Controls.Add( _panel );
			_panelFile = fileName;
			// Only a file that loaded as a valid panel becomes the one opened at the next start.
			SetLastPanelFile( fileName );
			Text = info.Name + " - " + _panel.PanelName;
			OnResizeClick( this, EventArgs.Empty );
			// When the bridge is not connected yet, it announces the panels itself on its next
			// channel connection.
			if( _bridge.IsConnected() )
			{
				_bridge.RefreshPanels();
			}
		}
		#endregion

		#region Menu item event handlers
		private void OnOpenClick( object sender, EventArgs e )
		{
			OpenLoadDialogue();
		}

		private void OnOptionsClick( object sender, EventArgs e )
		{
			OpenConfigureDialogue();
		}

		private void OnAboutClick( object sender, EventArgs e )
		{
			_about.ShowDialog( this );
		}

		private void OnEditClick( object sender, EventArgs e )
		{
			// The panel definition opens in the system's editor for XML.
			if( _panelFile != null )
			{
				Process.Start( _panelFile );
			}
		}

		/// <summary>
		/// The client area gets the panel's size plus the menu strip's height: a 700×480 panel
		/// under a 24-pixel menu gives 700×504.
		/// </summary>
		private void OnResizeClick( object sender, EventArgs e )
		{
			if( _panel != null )
			{
				ClientSize = new Size( _panel.Width, _panel.Height + _menuStrip.Height );
			}
		}

		public void OpenLoadDialogue()
		{
			using( var dialogue = new OpenFileDialog { Filter = "Panel definitions (*.xml)|*.xml", FileName = _panelFile } )
			{
				if( dialogue.ShowDialog( this ) == DialogResult.OK )
				{
					LoadPanel( dialogue.FileName );
				}
			}
		}
		#endregion

		#region Overrides
		private void OnPanelKeyDown( object sender, KeyEventArgs e )
		{
			// F5 redraws the panel and announces it to the service again.
			if( e.KeyCode == Keys.F5 )
			{
				_controller.Refresh();
				_bridge.RefreshPanels();
				e.Handled = true;
			}
		}

		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			return base.ProcessCmdKey( ref msg, keyData );
		}

		private void OnFormKeyDown( object sender, KeyEventArgs e )
		{
			OnPanelKeyDown( sender, e );
		}
		#endregion

		#region UI Event handlers
		private void OnFormActivated( object sender, EventArgs e )
		{
			_controller.Refresh();
		}

		private void OnFormDeactivate( object sender, EventArgs e ) { }

		/// <summary>
		/// The bridge connects only after the window has been shown and the panel has been built.
		/// </summary>
		private void OnFormShown( object sender, EventArgs e )
		{
			_splash.Close();
			_bridge.Connect();
		}

		/// <summary>
		/// The saved location and size are used only when the stored width is positive. The window
		/// state and topmost flag are always applied.
		/// </summary>
		private void OnVisibleChanged( object sender, EventArgs e )
		{
			// The window comes back where it was left, once, when first shown.
			if( Visible && !_isLoaded )
			{
				_isLoaded = true;
				var settings = Properties.Settings.Default;
				if( settings.PanelSize.Width > 0 )
				{
					Location = settings.PanelLocation;
					Size = settings.PanelSize;
				}
				WindowState = settings.PanelState;
				TopMost = settings.PanelTopMost;
			}
		}

		/// <summary>
		/// Both the form's closing and any other caller reach here. The flag makes sure settings
		/// are saved and the bridge disconnected only once.
		/// </summary>
		private void ShutDown()
		{
			if( _isClosing )
			{
				return;
			}
			_isClosing = true;
			var settings = Properties.Settings.Default;
			settings.PanelState = WindowState;
			// Location and size are kept only in the normal state, so a maximized or minimized
			// window does not overwrite the bounds restored at the next start.
			if( WindowState == FormWindowState.Normal )
			{
				settings.PanelLocation = Location;
				settings.PanelSize = Size;
			}
			settings.Save();
			_bridge.Disconnect();
		}

		private void OnMouseEnterForm( object sender, EventArgs e )
		{
		}

		private void OnExitClick( object sender, EventArgs e )
		{
			Close();
		}

		private void OnFormClosing( object sender, FormClosingEventArgs e )
		{
			ShutDown();
		}

		/// <summary>
		/// The controller's buttons are reset first, then the bridge turns LEDs off and asks the
		/// service for their state again.
		/// </summary>
		private void OnResetClick( object sender, EventArgs e )
		{
			_controller.ResetButtons();
			_bridge.ResetPanels();
		}

		/// <summary>
		/// Edit needs a loaded file, and Resize needs a panel.
		/// </summary>
		private void OnMenuOpening( object sender, EventArgs e )
		{
			_editMenuItem.Enabled = _panelFile != null;
			_resizeMenuItem.Enabled = _panel != null;
		}

		private void OpenConfigureDialogue()
		{
			_options.LockChecked();
			_options.ShowDialog( this );
		}
		#endregion

		#region Dispose methods
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				components?.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
	}
}
