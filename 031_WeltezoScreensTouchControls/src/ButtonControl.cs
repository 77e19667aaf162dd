using System;
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// Button Control Class. 
	/// </summary>
	[LayoutControl("Button")]
	public class ButtonControl : SkinableScreenControl
	{
		#region Commands 

		/// <summary>
		/// Shared by every button. It is created once in the static constructor and bound per
		/// instance to SelectCommandExecuted.
		/// </summary>
		private static RoutedUICommand selectCommand;

		public static RoutedUICommand SelectCommand
		{
			get { return selectCommand; }
		}

		#endregion 

		#region Dependency Properties 

		/// <summary>
		/// The dependency property for the text. 
		/// </summary>
		public static readonly DependencyProperty TextProperty;

		/// <summary>
		/// The dependecy property for stretch. 
		/// </summary>
		public static readonly DependencyProperty StretchProperty;

		#endregion 

		#region Constructors 

		/// <summary>
		/// Text defaults to an empty string and Stretch to false until layout properties set them.
		/// </summary>
		static ButtonControl()
		{
			// Set the command. 
			ButtonControl.selectCommand = new RoutedUICommand( "Select", "SelectCommand", typeof( ButtonControl ) );

			// Regsiter the dependency property for the text. 
			ButtonControl.TextProperty = DependencyProperty.Register( "Text", typeof( string ), typeof( ButtonControl ), new UIPropertyMetadata( string.Empty ) );

			// Register the stretch dependency property. 
			ButtonControl.StretchProperty = DependencyProperty.Register( "Stretch", typeof( bool ), typeof( ButtonControl ), new UIPropertyMetadata( false ) );

			// Set the Default Style. 
			DefaultStyleKeyProperty.OverrideMetadata( typeof( ButtonControl ), new FrameworkPropertyMetadata( typeof( ButtonControl ) ) );
		}

		#endregion 

		#region Instance Variables 

		/// <summary>
		/// Each button owns its provider. The Provider setter disposes the one it replaces, and
		/// Dispose clears it through that setter.
		/// </summary>
		protected ActionProvider actionProvider = new ActionProvider();
		#endregion 

		#region Properties 
		
		/// <summary>
		/// Gets or sets the provider. 
		/// </summary>
		protected ActionProvider Provider
		{
			get { return this.actionProvider; }
			set 
			{
				// Dispose the previous provider. 
				if( this.actionProvider != null )
				{
					// Replacing the provider disposes the old one, so a provider assigned here
					// belongs to this button from then on.
					this.actionProvider.Dispose();
				}

				this.actionProvider = value;
			}
		}

		/// <summary>
		/// Gets the text. 
		/// </summary>
		public string Text
		{
			get { return (string)this.GetValue( TextProperty ); }
			set { this.SetValue( TextProperty, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this button stretches across the screen. 
		/// </summary>
		public bool Stretch
		{
			get { return (bool)this.GetValue( StretchProperty ); }
			set { this.SetValue( StretchProperty, value ); }
		}

		#endregion 

		/// <summary>
		/// Initializes a new instance of the <see cref="ButtonControl"/> class. 
		/// </summary>
		public ButtonControl()
		{
			// Register the actions, so that we have an interface we can call. 
			this.RegisterInterfaces();

			// Regsiter the commands, for UI binding. 
			this.CommandBindings.Add( new CommandBinding( ButtonControl.SelectCommand, this.SelectCommandExecuted ) );
		}

		/// <summary>
		/// Regsiter the actions, so that we have an interface we can call. 
		/// </summary>
		public void RegisterInterfaces()
		{
			// Registers the event name that the select command fires; both strings must match.
			this.Provider.TryRegisterEvent( "Button.Selected" );
		}
		#region UI Events 
	
		/// <summary>
		/// Called when the select command of this control is executed. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void SelectCommandExecuted( object sender, ExecutedRoutedEventArgs args )
		{
			// Just fire the even. 
			ContextExecutor.FireEvent( "Button.Selected" );
		}


		#endregion 

		#region Event Handling 

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if( this.Properties != null )
			{
				// Layout properties may arrive off the UI thread, and dependency properties are
				// set on it, so the call is queued on the dispatcher.
				if( Dispatcher.CheckAccess() ) 
				{
					// Check if test is in the properties, and if so, set the text poperty. 
					string txt;
					// A key that is absent or does not convert leaves the current value unchanged.
					if( this.TryGetPropertyString( "text", out txt ) )
					{
						// Set the text. 
						this.Text = txt; 
					}


					bool stretch;
					if( this.TryGetPropertyBoolean( "stretch", out stretch ) )
					{
						this.Stretch = stretch;
					}
				}
				else 
				{
					this.Dispatcher.BeginInvoke( new VoidHandler( this.OnPropertiesChanged ) ); 
				}
			}
		}

		#endregion 

		#region IDisposable 

		/// <summary>
		/// Dispose this Button Control and its event handlers. 
		/// </summary>
		public override void Dispose()
		{
			// Dispose of the actionprovider/. 
			this.Provider = null;

			// Dispose of the base. 
			base.Dispose();
		}

		#endregion 
	}
}
