using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.General.IconLibrary;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Enables icons to be transferred to Titan.
	/// </summary>
	[MenuProvider( "Icons" )]
	public abstract class IconController : InfoController<int>, ITitanController
	{
		/// <summary>
		/// Provides access to synchronous messaging within a Titan session.
		/// </summary>
		private ITitanSession session;

		/// <summary>
		/// Connects server automation for icons.
		/// </summary>
		private TitanClientAdaptor<IIcons, INullInterface> titanIconsClient;

		/// <summary>
		/// Initialises a new instance of the <see cref="IconController"/> class.
		/// </summary>
		public IconController() : base( true )
		{
			this.ForceAsyncUpdate = true;
			this.RegisterInterfaces();
		}

		[MenuAction( "GetCurrentIconId", typeof( StringHandler ) )]
		public abstract void GetCurrentIconId( string propertyId );

		[MenuAction( "SetCurrentIconId", typeof( StringHandler ) )]
		public abstract void SetCurrentIconId( string iconId );

		public abstract int StoreIconToTitan( string iconId );
		public abstract int StoreColourIcon( List<Color> colourList );
		public abstract int CreateIconFromStream( Stream swatch );

		/// <summary>
		/// Makes the controller and its properties accessible from script provider.
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider( this );
			Provider.RegisterProperty( "Icons.Controller", this ); //Convenience property.
		}

		/// <summary>
		/// Maintain the menu property value.
		/// </summary>
		protected override void RefreshProperties()
		{
		}

		/// <summary>
		/// Gets the key for this controller when it's within another class.
		/// </summary>
		public override string XmlNodeName => "iconController";

		/// <summary>
		/// Returns null when there is no info, including any titanId of zero or less. IconId is
		/// read again after UpdateInfoItem, so the result is whatever the info object holds at that
		/// point.
		/// </summary>
		public string GetIconIdFromTitanId( int titanId )
		{
			IconStateInfo info = this.GetIconInfo( titanId );
			if ( info != null )
			{
				string iconId = info.IconId;
				if ( string.IsNullOrEmpty( iconId ) )
				{
					this.UpdateInfoItem( titanId );
				}
				return info.IconId;
			}
			return null;
		}

		[MenuAction( "StoreIcon", "Store Icon" )]
		public void StoreIcon( string iconId, string propertyId )
		{
			int titanId = this.StoreIconToTitan( iconId );
			Provider.SetProperty( propertyId, titanId );
		}

		/// <summary>
		/// Store the icon properly scaled for Titan given the icon given the user provided scaling mode.
		/// </summary>
		[MenuAction( "StoreIconWithScalingMode", "Store Icon" )]
		public void StoreIcon( string iconIdPropertyId, string destinationIconPropertyId, string scalingModePropertyId )
		{
			// The property must hold an IconScalingMode value. A null or differently typed value
			// throws on this cast.
			IconScalingMode scalingMode = (IconScalingMode)Provider.GetPropertyValue( scalingModePropertyId );
			string iconId = Provider.GetPropertyString( iconIdPropertyId );
			string newIconId = this.StoreIcon( iconId, destinationIconPropertyId, scalingMode );
			// The source property is rewritten only when scaling produced a different id.
			if ( iconId != newIconId )
			{
				Provider.SetProperty( iconIdPropertyId, newIconId );
			}
		}

		/// <summary>
		/// Scales first, then stores the scaled id, and returns the id that was actually stored.
		/// </summary>
		public string StoreIcon( string iconId, string destinationIconPropertyId, IconScalingMode scalingMode )
		{
			string newIconId = this.SetIconScalingMode( iconId, scalingMode );
			this.StoreIcon( newIconId, destinationIconPropertyId );
			return newIconId;
		}

		//Cannot directly go to Titan. No command for this yet. So use icon UUID.
		public virtual string SetIconScalingMode( string iconId, IconScalingMode scalingMode )
		{
			return iconId;
		}

		#region ITitanController Members

		/// <summary>
		/// Gets or sets the current Titan session.
		/// </summary>
		public ITitanSession Session
		{
			get
			{
				return this.session;
			}
			// Handlers are removed from the old session before the swap. This keeps exactly one
			// subscription per session, even when the same session is assigned again. Child
			// controllers receive the same value, including null.
			set
			{
				if ( this.session != null )
				{
					this.session.Connected -= new EventHandler( this.OnSessionConnected );
					this.session.Disconnected -= new EventHandler( this.OnSessionDisconnected );
				}

				this.session = value;

				if ( this.session != null )
				{
					this.session.Connected += new EventHandler( this.OnSessionConnected );
					this.session.Disconnected += new EventHandler( this.OnSessionDisconnected );
				}

				// Pass the session to child controllers.
				foreach ( var controller in this.childControllers )
				{
					if ( controller is ITitanController )
					{
						( (ITitanController)controller ).Session = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets a value which allows automation of icons on Titan.
		/// </summary>
		public virtual IIcons TitanIcons
		{
			get
			{
				// Null until a session raises Connected, and again after Disconnected.
				if ( this.titanIconsClient != null )
				{
					return this.titanIconsClient.Client;
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Provide handling to become active once a session is connected.
		/// </summary>
		protected virtual void OnSessionConnected( object sender, EventArgs e )
		{
			// The client is taken from the current Session property, not from sender.
			this.titanIconsClient = this.Session.GetClient<IIcons>();
		}

		/// <summary>
		/// Provide handling when a session is disconnected.
		/// </summary>
		protected virtual void OnSessionDisconnected( object sender, EventArgs e )
		{
			this.titanIconsClient = null;
		}

		public IconStateInfo GetIconInfo( int id )
		{
			return GetIconInfo( id, GetInfoOptions.None );
		}

		public IconStateInfo GetIconInfo( int id, GetInfoOptions OverrideAsyncRetrieval )
		{
			//no point in trying to get non-icon info for an icon yet
			if ( id <= 0 )
			{
				return null;
			}

			return base.GetInfoItem( id, OverrideAsyncRetrieval ) as IconStateInfo;
		}
	}
}
