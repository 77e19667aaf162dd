/*
 * Shows a colour swatch inside a header: the layout's "colour" property becomes the Colour brush,
 * read either from text through WPF's BrushConverter or from an AcwColour value. The constructor
 * turns on the inherited Stretch and ShowBackground. Property updates that arrive off the UI
 * thread are re-posted to the control's dispatcher before they are read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Weltezo.Acw;
using Weltezo.General.WpfControlLibrary;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("ColourIndicator")]
	public class ColourIndicatorControl : HeaderControl
	{
		/// <summary>
		/// Dependency property for colour. 
		/// </summary>
		public static readonly DependencyProperty ColourProperty;

		static ColourIndicatorControl()
		{
			// Colour defaults to null and stays null until a usable "colour" property has been
			// read.
			ColourIndicatorControl.ColourProperty = DependencyProperty.Register( "Colour", typeof( Brush ), typeof( ColourIndicatorControl ), new UIPropertyMetadata( null ) );

			// Register the default style. 
			DefaultStyleKeyProperty.OverrideMetadata( typeof( ColourIndicatorControl ), new FrameworkPropertyMetadata( typeof ( ColourIndicatorControl ) ) );
		}

		public ColourIndicatorControl() : base()
		{
			// Overrides for header properties. 
			this.Stretch = true; 
			this.ShowBackground = true; 
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if( this.Properties != null )
			{
				if( Dispatcher.CheckAccess() )
				{
					string colourKey; 
					// A text value wins; the raw parameter is looked at only when the value cannot
					// be read as a string.
					if( this.TryGetPropertyString( "colour", out colourKey ) )
					{
						try
						{
							var brushConverter = new BrushConverter();
							// ConvertFromInvariantString accepts forms such as a colour name or
							// "#FF0000"; a FormatException is logged as a warning and leaves the
							// previous brush in place.
							this.SetValue( ColourIndicatorControl.ColourProperty, brushConverter.ConvertFromInvariantString( colourKey ) as Brush ); 
						}
						catch( FormatException ex )
						{
							ExceptionManager.LogException( ex, System.Diagnostics.TraceEventType.Warning );
						}
					}
					else 
					{
						ActionParameter colourParameter; 
						if( this.Properties.TryGetValue( "colour", out colourParameter ) &&
							colourParameter.Value != null )
						{
							// Check what type this is. 
							var colourValue = colourParameter.Value as AcwColour;


							// A parameter value of any other type is ignored, so the current brush
							// is kept.
							if( colourValue != null )
							{
								// Set the brush. 
								this.SetValue( ColourIndicatorControl.ColourProperty, new SolidColorBrush( colourValue.ToWpfColour() ) ); 
							}
						}
					}	
				}
				else 
				{
					// Update the properties on the right dispatcher. 
					this.Dispatcher.BeginInvoke( new Weltezo.Menus.VoidHandler( this.OnPropertiesChanged ) ); 
				}

			}
		}
	}
}
