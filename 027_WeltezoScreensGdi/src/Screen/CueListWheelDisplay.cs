using System.Drawing;
using System.Windows.Forms;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Devices;
using Weltezo.Titan.Groups;

using Weltezo.Titan;
using Weltezo.Screens.Framework;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Gdi.Screen
{
	[LayoutControl("CueListWheelDisplay")]
	public class CueListWheelDisplay : SteppedPlaybackWheelDisplay
	{
		private System.ComponentModel.IContainer components;
		#region window creation

		public CueListWheelDisplay()
		{
			InitializeComponent();
			this.Title = "Connected Cue List";
			ItemLines = 0;
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			if ( Properties != null )
			{
				ActionParameter value;
				if ( Properties.TryGetValue("CueLists", out value) )
				{
					Controller = value.Value as SteppedPlaybackController;
				}
			}
		}
#endregion

		protected CueListController CueLists
		{
			get 
			{
				// Null unless Controller is a CueListController. DrawStep and CalculateStartIndex
				// read it directly.
				return Controller as CueListController;
			}
		}

		/// <summary>
		/// The next cue gets a black frame. Every other step is drawn by the base class.
		/// </summary>
		protected override void DrawStep(Graphics graphics, Rectangle stepInfoArea, int stepIndex)
		{
			int nextStepIndex = CueLists.NextStepIndex;
			// A negative index means there is no next cue, so every step falls through to the base
			// drawing.
			if ( nextStepIndex >= 0 && stepIndex == nextStepIndex )
			{
				graphics.DrawRectangle(Pens.Black, stepInfoArea);
				graphics.DrawString(ChaseStepInfo(stepIndex), this.Font, Brushes.Black, stepInfoArea);
				return;
			}
			base.DrawStep(graphics, stepInfoArea, stepIndex);
		}

		/// <summary>
		/// Keeps the next cue in view with context. With 5 rows, base start 0 and next cue 6: 6 - 0
		/// &gt;= 4, so start = 6 - 5 + 2 = 3. Rows 3 to 7 show, with the next cue fourth and one
		/// row after it. When the next cue is at or above the top row, start moves to one row
		/// before it.
		/// </summary>
		protected override int CalculateStartIndex(int availableRows)
		{
			int result = base.CalculateStartIndex(availableRows);
			int nextStepIndex = CueLists.NextStepIndex;
			if ( nextStepIndex >= 0 )
			{
				// The display has limited rows which means that we may not show the next step. Make it follow, but not so closely that no context is ever shown.
				if ( (nextStepIndex - result) >= (availableRows - 1) )
				{
					result = nextStepIndex - availableRows + 2; 
				}
				else if ( (nextStepIndex - result) < 1 )
				{
					result = nextStepIndex - 1;
				}
			}
			return result;
		}
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// CueListWheelDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "CueListWheelDisplay";
			this.Size = new System.Drawing.Size(131, 112);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
