namespace Weltezo.Screens.Gdi.Hud
{
    partial class ExpertHud
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.WindowTitle = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.expertHandleGroupView1 = new Weltezo.Screens.Gdi.Hud.ExpertHandleGroupView();
            this.SuspendLayout();
            // 
            // WindowTitle
            // 
            this.WindowTitle.AutoSize = true;
            this.WindowTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.WindowTitle.Font = new System.Drawing.Font("Gill Sans MT", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowTitle.ForeColor = System.Drawing.Color.White;
            this.WindowTitle.Location = new System.Drawing.Point(0, 0);
            this.WindowTitle.Name = "WindowTitle";
            this.WindowTitle.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.WindowTitle.Size = new System.Drawing.Size(37, 16);
            this.WindowTitle.TabIndex = 1;
            this.WindowTitle.Text = "label1";
            this.toolTip1.SetToolTip(this.WindowTitle, "Drag to move the window. Hold Alt\r\nand drag a corner to resize.");
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(10, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(468, 2);
            this.label2.TabIndex = 2;
            this.toolTip1.SetToolTip(this.label2, "Drag to move the window. Hold Alt\r\nand drag a corner to resize.");
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(10, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(468, 2);
            this.label3.TabIndex = 3;
            this.toolTip1.SetToolTip(this.label3, "Drag to move the window. Hold Alt\r\nand drag a corner to resize.");
            // 
            // expertHandleGroupView1
            // 
            this.expertHandleGroupView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.expertHandleGroupView1.BackColor = System.Drawing.Color.Transparent;
            this.expertHandleGroupView1.Controller = null;
            this.expertHandleGroupView1.Enabled = false;
            this.expertHandleGroupView1.HandlesAcrossWidth = 10;
            this.expertHandleGroupView1.Location = new System.Drawing.Point(0, 16);
            this.expertHandleGroupView1.Margin = new System.Windows.Forms.Padding(0);
            this.expertHandleGroupView1.Name = "expertHandleGroupView1";
            this.expertHandleGroupView1.Size = new System.Drawing.Size(482, 81);
            this.expertHandleGroupView1.TabIndex = 0;
            this.expertHandleGroupView1.TitleChanged += new System.EventHandler(this.expertHandleGroupView1_TitleChanged);
            // 
            // ExpertHud
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.ClientSize = new System.Drawing.Size(482, 97);
            this.ControlBox = false;
            this.Controls.Add(this.WindowTitle);
            this.Controls.Add(this.expertHandleGroupView1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExpertHud";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Hud";
            this.toolTip1.SetToolTip(this, "Drag to move the window. Hold Alt\r\nand drag a corner to resize.");
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Hud_MouseUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Hud_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Hud_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ExpertHandleGroupView expertHandleGroupView1;
        private System.Windows.Forms.Label WindowTitle;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
