using System.Windows;
using System.Windows.Controls;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Base for panels that size their items toward TargetItemWidth and TargetItemHeight, with 80
	/// by 48 as the defaults.
	/// </summary>
	public abstract class TargetSizePanel : UniformVirtualizingPanel
	{
		/// <summary>
		/// Gets or sets the target width of a item in the panel.
		/// </summary>
		public double TargetItemWidth
		{
			get { return (double)GetValue(TargetItemWidthProperty); }
			set { SetValue(TargetItemWidthProperty, value); }
		}
		/// <summary>
		/// Changing either target size calls ItemSizeParamsChanged so the layout can be
		/// recalculated.
		/// </summary>
		public static readonly DependencyProperty TargetItemWidthProperty = DependencyProperty.Register("TargetItemWidth", typeof(double), typeof(TargetSizePanel), new UIPropertyMetadata(80.0, new PropertyChangedCallback(ItemSizeParamsChanged)));

		/// <summary>
		/// Gets or sets the target height of a item in the panel.
		/// </summary>
		public double TargetItemHeight
		{
			get { return (double)GetValue(TargetItemHeightProperty); }
			set { SetValue(TargetItemHeightProperty, value); }
		}
		public static readonly DependencyProperty TargetItemHeightProperty = DependencyProperty.Register("TargetItemHeight", typeof(double), typeof(TargetSizePanel), new UIPropertyMetadata(48.0, new PropertyChangedCallback(ItemSizeParamsChanged)));

		/// <summary>
		/// Gets or sets the number of columns.
		/// </summary>
		protected double Columns
		{
			get;
			set;
		}
	}
}
