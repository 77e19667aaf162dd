/*
 * Text input information for a caption that carries a picture property alongside its text. The
 * constructor reads the property name from the XML and, for captions of input type "Picture",
 * hides the keyboard. WireUpEvents resolves the picture parameter once and listens for its
 * changes; each change recomputes PictureMode and raises OnUpdated. UnWireEvents detaches the
 * handler before the base class unwires. While the bound value is an AcwScribbleIcon, Text reads
 * as empty and rejects writes.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;
using System.Xml;

namespace Weltezo.Titan.Controllers.TextInput
{
	public class PictureTextInputInformation : ActionParameterTextInputInformation
	{
		private ActionParameter pictureClient;
		protected readonly MenuPropertyLink picturePropery;

		public ActionParameter PictureClient
		{
			get { return pictureClient; }
			protected set { pictureClient = value; }
		}

		private bool pictureMode;

		public bool PictureMode
		{
			get { return pictureMode; }
			set
			{
				if (value != pictureMode)
				{
					pictureMode = value;
				}
			}
		}

		private bool showKeyboard = true;

		public bool ShowKeyboard
		{
			get { return showKeyboard; }
			set
			{
				if (value != showKeyboard)
				{
					showKeyboard = value;
				}
			}
		}

		public PictureTextInputInformation(MenuCaption caption, XmlNode xml)
			: base(caption)
		{
			// The XPath looks for a child textInput element that has a pictureProperty attribute;
			// without one the constructor throws.
			XmlNode pictureNode = xml.SelectSingleNode("textInput[@pictureProperty]");

			if (pictureNode == null)
				throw new ArgumentException("\"pictureProperty\" attribute must be specified for textInput type \"PictureText\".");

			picturePropery = new MenuPropertyLink(pictureNode.Attributes["pictureProperty"].Value);

			// A 'Picture' info will not have any text boxes, editSelect or numberpad
			// It will just be the Picture
			if (caption.TextInputType == "Picture")
			{
				ShowKeyboard = false;
			}
		}

		public override void WireUpEvents()
		{
			base.WireUpEvents();

			// The null check makes repeated WireUpEvents calls keep the first subscription instead
			// of adding the handler again.
			if (pictureClient == null)
			{
				pictureClient = ((ActionProvider) caption).GetProperty(picturePropery);
				pictureClient.ValueChanged += iconClient_ValueChanged;
			}
		}

		public override void UnWireEvents()
		{
			if (pictureClient != null)
			{
				pictureClient.ValueChanged -= iconClient_ValueChanged;
				pictureClient = null;
			}

			base.UnWireEvents();
		}

		private void iconClient_ValueChanged(object sender, EventArgs e)
		{
			if (caption.TextInputType == "Picture")
			{
				ShowKeyboard = false;
			}

			// True only for a non-empty string or a positive int: "" or 0 give false, 5 gives
			// true, and any other value type gives false.
			PictureMode =
				(pictureClient.Value is string && !string.IsNullOrEmpty((string) pictureClient.Value)) ||
				(pictureClient.Value is int && (int) pictureClient.Value > 0);

			OnUpdated();
		}


		public override string Text
		{
			get
			{
                if (client != null && client.Value is AcwScribbleIcon) 
                { 
                    return string.Empty; 
                }

				return base.Text;
			}
            set
            {
                if (client == null || !(client.Value is AcwScribbleIcon))
                {
                    base.Text = value;
                }
                else
                {
                    // Writing text while the bound value is a scribble icon throws
                    // NotSupportedException naming the value's type and the parameter id.
                    throw new NotSupportedException(string.Format("No parser for ActionParameter type {0}, parameter ID {1}", value == null ? "NULL" : value.GetType().ToString(), client.Id));
                }
            }
		}
	}
}
