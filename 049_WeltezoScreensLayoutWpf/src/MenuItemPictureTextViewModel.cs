/*
 * Shows a menu item whose text-input bound property holds a scribble icon, rendered as an image
 * with captions. Each info update, and each ValueChanged of the bound property, runs UpdateImage
 * under a lock. The first bound property that is found is remembered and subscribed to, and later
 * passes fall back to it when the current caption page names no bound property. The base SyncData
 * and OnInfoUpdated are replaced, not extended.
 */
using System;
using System.Dynamic;
using System.Windows;
using Weltezo.General.ExceptionHandling;

using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.General.IconLibrary;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemPictureTextViewModel : MenuItemTextViewModel
	{		
		public const string TypeIdName = "MenuItemPictureTextViewModel";
		public override string GetTypeId()
		{
			return TypeIdName;
		}

		/// <summary>
		/// This becomes true once the ValueChanged handler is attached, so the handler is attached
		/// only once.
		/// </summary>
		private bool ImageSourceSet;
		/// <summary>
		/// The last bound property found is kept here. It is reused when the current caption page
		/// names none.
		/// </summary>
		private ActionParameter TextInputBoundProperty;
		private object imageLock = new object();

		public MenuItemPictureTextViewModel(string menustackId)
			: base(menustackId)
		{ }

		/// <summary>
		/// This does not call base.SyncData. A null info keeps the previous Info, and the image is
		/// refreshed anyway.
		/// </summary>
		public override void SyncData(WindowMenuViewModel menuModel, TouchStack touchStack, MenuItem info, int index)
		{
			this.IsLabelled = menuModel.AreMenuButtonsLabelled;
			this.Height = menuModel.MenuButtonHeight;
			IsTouchItem = menuModel is WindowTouchMenuViewModel;
			Index = index;

			if (info != null)
			{
				this.Info = info;
			}

			OnInfoUpdated();
		}

		/// <summary>
		/// The base caption handling is not called. Only UpdateImage sets the captions here.
		/// </summary>
		protected override void OnInfoUpdated()
		{
			UpdateImage();
		}

		/// <summary>
		/// Captions are re-applied only after a bound property has been found, using the same
		/// centred text as UpdateImage.
		/// </summary>
		protected override void PostMenuItemSelected()
		{
			if (this.Info != null && this.TextInputBoundProperty != null)
			{
				this.Caption = this.Info.Caption.Caption;
				this.CaptionAlignment = System.Windows.TextAlignment.Center;
				this.ParentCaption = this.Info.Caption.Caption;
			}
		}

		private void UpdateImage()
		{
			if (Info == null)
			{
				return;
			}

			// This lock serializes UpdateImage calls that come from info updates and from the
			// property's ValueChanged event.
			lock (imageLock)
			{
				try
				{
					var menuItem = Info;

					ActionParameter param;
					var boundPropertySpecified = false;
					if (menuItem.CurrentCaptionPage.PageCaption.TextInputBoundProperty != null)
					{
						param = menuItem.GetProperty(menuItem.CurrentCaptionPage.PageCaption.TextInputBoundProperty);
						boundPropertySpecified = true;
						TextInputBoundProperty = param;
					}
					else
					{
						if (TextInputBoundProperty != null)
						{
							param = menuItem.GetProperty(TextInputBoundProperty.Id);
						}
						else
						{
							// If no bound property has been seen yet, the method returns and
							// leaves the image and captions unchanged.
							return;
						}
					}

					var scribbleIcon = param.Value as AcwScribbleIcon;
					if (scribbleIcon != null)
					{
						var icon = WpfIconController.LoadIcon(scribbleIcon);
						if (icon != null)
						{
							icon.ScalingMode = IconScalingMode.Stretch;
							// The image is drawn twice as wide as it is tall, stretched to fit.
							// For example, a height of 40 gives an 80 by 40 image.
							this.Image = icon.Render(this.Height * 2, this.Height);
						}
						else
						{
							this.Image = null;
						}
					}
					else
					{
						this.Image = null;
					}

					this.Caption = this.Info.Caption.Caption;
					this.CaptionAlignment = System.Windows.TextAlignment.Center;
					this.Description = this.Info.Description;

					this.ParentCaption = this.Info.Caption.Caption;

					// Only the first pass that finds a bound property subscribes. ImageSourceSet
					// keeps later passes from adding the handler again.
					if (boundPropertySpecified && !ImageSourceSet)
					{
						ImageSourceSet = true;
						TextInputBoundProperty = param;
						TextInputBoundProperty.ValueChanged += new EventHandler(TextInputBoundProperty_ValueChanged);
					}

					// With no image, the page caption prompts the user to set one. Once an image
					// is shown, the prompt is cleared.
					if (this.Image == null)
					{
						this.PageCaption = "Tap to set";
					}
					else
					{
						this.PageCaption = string.Empty;
					}
				}
				catch(Exception ex)
				{
					// Any failure shows error text and is logged, and the image stays as the try
					// block left it.
					this.PageCaption = "Error occurred";
					ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
				}
			}
		}

		private void TextInputBoundProperty_ValueChanged(object sender, EventArgs e)
		{
			this.UpdateImage();
		}
	}
}
