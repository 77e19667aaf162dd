/*
 * Android side of the remote icon controller: it turns icon graphic data into Android drawables,
 * remembers the current icon path and uploads icon files to the Titan icon store.
 */
namespace AndroidRemote
{
	using Android.Content;
	using System.IO;
	using Android.Graphics;
	using Weltezo.Remote;
	using Weltezo.Titan.Controllers.Info;
	using Weltezo.Menus;
	using Weltezo.Menus.Providers;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Graphics;

	[MenuProvider("Icons")]
	public class AndroidIconController : RemoteIconController
	{		
		protected override Weltezo.Titan.Controllers.Info.StateInfo CreateInfoItem ()
		{
			return new AndroidIconStateInfo();
		}

		/// <summary>
		/// Decodes the whole byte array into a bitmap and stores it as a drawable on the info item.
		/// The cast holds because CreateInfoItem creates AndroidIconStateInfo items.
		/// </summary>
		protected override void GenerateDrawable(RemoteIconStateInfo iconInfo)
		{
			Bitmap iconBitmap = BitmapFactory.DecodeByteArray(iconInfo.GraphicData.Data, 0,
                                                        iconInfo.GraphicData.Data.Length);
	        Android.Graphics.Drawables.BitmapDrawable drawable = new Android.Graphics.Drawables.BitmapDrawable(iconBitmap);
            ((AndroidIconStateInfo)iconInfo).IconImage = drawable;
		}

		protected string CurrentIconPath { get; set; }

		/// <summary>
		/// Writes the path saved by SetCurrentIconId into the given provider property.
		/// </summary>
		public override void GetCurrentIconId(string propertyId)
		{
			Provider.SetProperty(propertyId, CurrentIconPath);
		}

		public override void SetCurrentIconId (string iconId)
		{
			CurrentIconPath = iconId;
		}

		/// <summary>
		/// iconId is read as a file path. Its bytes become the graphic, and the int returned is
		/// whatever CreateIconFromGraphic returns.
		/// </summary>
		public override int StoreIconToTitan (string iconId)
		{
			AcwGraphic graphic = new AcwGraphic();
            graphic.Data = File.ReadAllBytes(iconId);
            return TitanIcons.CreateIconFromGraphic(Session.CreateToken(null), graphic);
		}
	}

	public class AndroidIconStateInfo : RemoteIconStateInfo
	{
        public Android.Graphics.Drawables.Drawable IconImage
        {
            get;
            set;
        }
	}
}
