namespace Weltezo.Screens.Layout.Gdi
{
    partial class ScreenView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ScreenLayoutView
            // 
            this.Name = "ScreenLayoutView";
            this.Size = new System.Drawing.Size(189, 213);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
