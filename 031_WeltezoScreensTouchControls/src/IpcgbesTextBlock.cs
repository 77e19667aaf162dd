/*
 * Draws a fixed row of mask letters as separate text runs and recolours each run by whether its
 * flag is set in IpcgbesMask. Changing IpcgbesMask, Lowlight or Highlight routes through
 * MaskChanged to RefreshMask. RefreshMask builds the runs on first use, then gives set flags the
 * control's Foreground and clear flags the Lowlight brush.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
	public class IpcgbesTextBlock : TextBlock
	{
		/// <summary>
		/// Default None means no letter starts lit. The property is nullable, and a null mask
		/// leaves every letter in Lowlight.
		/// </summary>
		public static readonly DependencyProperty IpcgbesMaskProperty = DependencyProperty.Register("IpcgbesMask",
															typeof(AcwRecordMask?),
															typeof(IpcgbesTextBlock),
															new UIPropertyMetadata(AcwRecordMask.None, MaskChanged));
		public static readonly DependencyProperty LowlightProperty = DependencyProperty.Register("Lowlight",
															typeof(Brush), typeof(IpcgbesTextBlock),
															new UIPropertyMetadata(null, MaskChanged));
		public static readonly DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight",
															typeof(Brush), typeof(IpcgbesTextBlock),
															new UIPropertyMetadata(null, MaskChanged));

		public AcwRecordMask? IpcgbesMask
		{
			get { return (AcwRecordMask?)GetValue(IpcgbesMaskProperty); }
			set { SetValue(IpcgbesMaskProperty, value); }
		}

		public Brush Lowlight
		{
			get { return (Brush)GetValue(LowlightProperty); }
			set { SetValue(LowlightProperty, value); }
		}

		public Brush Highlight
		{
			get { return (Brush)GetValue(HighlightProperty); }
			set { SetValue(HighlightProperty, value); }
		}

		/// <summary>
		/// Shared change callback for all three properties; value is always the control whose
		/// property changed.
		/// </summary>
		static void MaskChanged(DependencyObject value, DependencyPropertyChangedEventArgs args)
		{
			IpcgbesTextBlock acwcontrol = (IpcgbesTextBlock)value;

			acwcontrol.RefreshMask();
		}

		void ForegroundChanged(object sender, EventArgs e)
		{
			RefreshMask();
		}

		/// <summary>
		/// One run per mask flag, keyed by flag so RefreshMask can recolour each letter without
		/// searching Inlines; empty until the first refresh.
		/// </summary>
		Dictionary<AcwRecordMask, Inline> maskElements = new Dictionary<AcwRecordMask, Inline>();

		/// <summary>
		/// Rebuilds both the dictionary and Inlines together, so any text previously set on the
		/// block is replaced by the eight runs.
		/// </summary>
		void CreateMask()
		{
			maskElements.Clear();
			Inlines.Clear();

			maskElements[AcwRecordMask.Intensity] = new Run("I ");
			maskElements[AcwRecordMask.Position] = new Run("P ");
			maskElements[AcwRecordMask.Colour] = new Run("C ");
			maskElements[AcwRecordMask.Gobo] = new Run("G ");
			maskElements[AcwRecordMask.Beam] = new Run("B ");
			maskElements[AcwRecordMask.Effect] = new Run("E ");
			maskElements[AcwRecordMask.Special] = new Run("S ");
			maskElements[AcwRecordMask.FX] = new Run("FX");

			foreach (var r in maskElements.Values)
			{
				Inlines.Add(r);
			}
		}

		/// <summary>
		/// Creates the runs lazily, so a control whose properties never change keeps its plain
		/// text.
		/// </summary>
		void RefreshMask()
		{
			if (maskElements.Count == 0)
			{
				CreateMask();
			}

			maskElements[AcwRecordMask.Intensity].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Intensity) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
			maskElements[AcwRecordMask.Position].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Position) > AcwRecordMask.None ? this.Foreground : this.Lowlight;

			maskElements[AcwRecordMask.Colour].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Colour) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
			maskElements[AcwRecordMask.Gobo].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Gobo) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
			maskElements[AcwRecordMask.Beam].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Beam) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
			maskElements[AcwRecordMask.Effect].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Effect) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
			maskElements[AcwRecordMask.Special].Foreground =
				(this.IpcgbesMask & AcwRecordMask.Special) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
			maskElements[AcwRecordMask.FX].Foreground =
				(this.IpcgbesMask & AcwRecordMask.FX) > AcwRecordMask.None ? this.Foreground : this.Lowlight;
		}
	}
}
