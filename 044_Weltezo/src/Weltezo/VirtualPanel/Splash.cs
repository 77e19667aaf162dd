namespace Weltezo.VirtualPanel
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Start-up window shown while the main form loads the panel; the main form closes it once shown.
	/// </summary>
	public class Splash : Form
	{
		public Splash()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			BackColor = Color.FromArgb( 216, 216, 216 );
			Size = new Size( 320, 120 );
			BackgroundImage = Properties.Resources.GetSplashImage();
			if( BackgroundImage != null )
			{
				Size = BackgroundImage.Size;
			}
			else
			{
				Controls.Add( new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = Application.ProductName + "\nLoading panel..." } );
			}
		}
	}
}
