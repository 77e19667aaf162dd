/*
 * Extends the action-parameter text binding with a second bound property that decides whether the
 * caption shows a picture. That property is named by the pictureProperty attribute of a textInput
 * child in the menu XML. It is looked up and subscribed on the first WireUpEvents and released
 * before the base binding in UnWireEvents.
 */
using System;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.ActionItems;
using Weltezo.Menus.Property;
using Weltezo.Menus.TextInput;

namespace Weltezo.Titan.Controllers.TextInput
{
    public class PictureTextInputInformation : ActionParameterTextInputInformation
    {
        private ActionParameter pictureClient;

        protected readonly MenuPropertyLink picturePropery;

        private bool pictureMode = false;

        public ActionParameter PictureClient
        {
            get { return pictureClient; }
            protected set { pictureClient = value; }
        }

        public PictureTextInputInformation(MenuCaption caption, XmlNode xml)
            : base(caption)
        {
            // The XPath matches only a textInput child that carries a pictureProperty attribute,
            // so a textInput without the attribute also leads to the exception below.
            XmlNode iconPropertyXml = xml.SelectSingleNode("textInput[@pictureProperty]");

            if (iconPropertyXml == null)
            {
                throw new ArgumentException("\"pictureProperty\" attribute must be specified for textInput type \"PictureText\".");
            }

            picturePropery = new MenuPropertyLink((((XmlAttribute)iconPropertyXml.Attributes["pictureProperty"]).Value));
        }

        public override void WireUpEvents()
        {
            base.WireUpEvents();

            // The null check stops a repeated WireUpEvents from subscribing twice.
            if (pictureClient == null)
            {
                pictureClient = caption.GetProperty(picturePropery);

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
            // Picture mode is on for a non-empty string or a positive integer, and off for any
            // other value or type. For example, "" or 0 gives false and 3 gives true.
            PictureMode = ((pictureClient.Value is string) && (!String.IsNullOrEmpty((string)pictureClient.Value)) ||
                   ((pictureClient.Value is Int32)  && ((Int32)pictureClient.Value) > 0));

            // Updated is raised even when the mode did not change, because the PictureMode setter
            // only stores the value.
            OnUpdated();
        }

    
        public bool PictureMode
        {
            get
            {
                return pictureMode;
            }

            set
            {
                if (value != pictureMode)
                {
                    pictureMode = value;
                }
            }
        }
    }
}
