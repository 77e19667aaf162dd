/*
 * Exposes three layout-driven display values for a skinned text editor: ShowBackground and
 * ShowValidationState, which both default to true, and a three-state ValidationState. Each
 * incoming property change is marshalled to the UI thread, passed to the base handler, and then
 * matched by id to one of these properties; other ids reach only the base. Any exception raised
 * along the way is logged as an error and not thrown.
 */
using System;
using System.Windows;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl( "TextEdit" )]
	public class TextEditControl : SkinableScreenControl
	{
		/// <summary>
		/// The dependency property for whether background should be shown. 
		/// </summary>
		public static readonly DependencyProperty ShowBackgroundProperty;

		/// <summary>
		/// the dependency proeprty for whether the valdiation state should be shown. 
		/// </summary>
		public static readonly DependencyProperty ShowValidationStateProperty; 

		/// <summary>
		/// Dependency property for the validation state. 
		/// </summary>
		public static readonly DependencyProperty ValidationStateProperty;


		static TextEditControl()
		{
			TextEditControl.ShowBackgroundProperty = DependencyProperty.Register( "ShowBackground", typeof( bool ), typeof( TextEditControl ), new UIPropertyMetadata( true ) );
			TextEditControl.ShowValidationStateProperty = DependencyProperty.Register( "ShowValidationState", typeof( bool ), typeof( TextEditControl ) , new UIPropertyMetadata( true ) );
			// A null ValidationState means no validation result, as distinct from true or false.
			TextEditControl.ValidationStateProperty = DependencyProperty.Register( "ValidationState", typeof( bool? ), typeof( TextEditControl ), new UIPropertyMetadata( null ) );

			// Register default style. 
			DefaultStyleKeyProperty.OverrideMetadata( typeof( TextEditControl ), new FrameworkPropertyMetadata( typeof( TextEditControl ) ) );
		}

		/// <summary>
		/// Constructor. 
		/// </summary>
		public TextEditControl()
		{
		}

		protected override void OnPropertyChanged( ActionParameterChangedEventArgs e )
		{
			try
			{
				if( this.Dispatcher.CheckAccess() )
				{
					base.OnPropertyChanged( e );
					switch( e.PropertyId )
					{
						case "ShowBackground":
							// A new value that is not a bool throws an InvalidCastException here,
							// which the catch below logs, leaving the property as it was.
							this.ShowBackground = ( bool ) e.NewValue;
							break;
						case "ShowValidationState":
							this.ShowValidationState = ( bool ) e.NewValue;
							break;
						case "ValidationState":
							// A boxed bool passes this test; null and every other type fall
							// through to the text parse.
							if( e.NewValue is bool? )
							{
								this.ValidationState = ( bool? ) e.NewValue;
							}
							else 
							{
								bool result; 
								// Text such as "True" or "false" parses regardless of case; null,
								// or text like "yes", clears the state to null.
								if( e.NewValue != null && Boolean.TryParse( e.NewValue.ToString(), out result ) )
								{
									this.ValidationState = result;
								}
								else 
								{
									this.ValidationState = null;
								}
							}
							break;
					}
				}
				else 
				{
					// The posted call runs this method again with the same arguments on the UI
					// thread, where it has its own try block; this catch only covers the posting.
					this.Dispatcher.BeginInvoke( new OnPropertyChangedHandler( this.OnPropertyChanged ), e );
				}
			}
			catch( Exception ex )
			{
				ExceptionManager.LogException( ex, System.Diagnostics.TraceEventType.Error );
			}
		}

		public bool ShowBackground
		{
			get { return (bool) this.GetValue( ShowBackgroundProperty ); }
			set { this.SetValue( ShowBackgroundProperty, value ); }
		}

		public bool ShowValidationState
		{
			get { return (bool) this.GetValue( ShowValidationStateProperty); }
			set { this.SetValue( ShowValidationStateProperty, value ); }
		}

		public bool? ValidationState
		{
			get { return (bool?) this.GetValue( ValidationStateProperty ); }
			set { this.SetValue( ValidationStateProperty, value ); }
		}
	}
}
