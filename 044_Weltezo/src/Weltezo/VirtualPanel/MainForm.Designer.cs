namespace Weltezo.VirtualPanel
{
	using System.Drawing;
	using System.Windows.Forms;

	public partial class MainForm
	{
		/// <summary>
		/// The menus (File: Open, Edit, Exit; Tools: Resize, Reset, Options, About) and the host of the panel.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			_openMenuItem = new ToolStripMenuItem( "&Open...", null, OnOpenClick, Keys.Control | Keys.O );
			_editMenuItem = new ToolStripMenuItem( "&Edit", null, OnEditClick );
			_menuSeparator = new ToolStripSeparator();
			_exitMenuItem = new ToolStripMenuItem( "E&xit", null, OnExitClick );
			_fileMenuItem = new ToolStripMenuItem( "&File", null, _openMenuItem, _editMenuItem, _menuSeparator, _exitMenuItem );
			_resizeMenuItem = new ToolStripMenuItem( "&Resize to panel", null, OnResizeClick );
			_optionsMenuItem = new ToolStripMenuItem( "&Options...", null, OnOptionsClick );
			_aboutMenuItem = new ToolStripMenuItem( "&About...", null, OnAboutClick );
			_toolsMenuItem = new ToolStripMenuItem( "&Tools", null, _resizeMenuItem, new ToolStripMenuItem( "Re&set", null, OnResetClick ), _optionsMenuItem, _aboutMenuItem );
			_fileMenuItem.DropDownOpening += OnMenuOpening;
			_toolsMenuItem.DropDownOpening += OnMenuOpening;
			_menuStrip = new MenuStrip();
			_menuStrip.Items.AddRange( new ToolStripItem[] { _fileMenuItem, _toolsMenuItem } );
			_panelHost = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
			_panelHost.MouseEnter += OnMouseEnterForm;
			Controls.Add( _panelHost );
			Controls.Add( _menuStrip );
			MainMenuStrip = _menuStrip;
			KeyPreview = true;
			ClientSize = new Size( 704, 486 );
			Text = "Virtual Panel";
			Icon = Properties.Resources.GetAppIcon() ?? Icon;
			Activated += OnFormActivated;
			Deactivate += OnFormDeactivate;
			Shown += OnFormShown;
			VisibleChanged += OnVisibleChanged;
			FormClosing += OnFormClosing;
			KeyDown += OnFormKeyDown;
		}
	}
}
