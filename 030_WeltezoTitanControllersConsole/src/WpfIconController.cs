/*
 * Moves scribble icons between the process-wide IconLibrary and the server's icon store. Storing
 * serialises an icon to XML bytes and returns the server id, or 0 on failure. Info-item updates
 * fetch the bytes, parse them into the library's working set and hand the icon to
 * WpfIconStateInfo. Static helpers turn icon data into WPF image sources, and colour lists or
 * streams become icons that are stored at once. Several members take iconLock around library and
 * server access.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Xml;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper;
using System.Windows.Media;
using System.ServiceModel;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Color = System.Drawing.Color;

namespace Weltezo.Titan.Controllers.Console
{
    [MenuProvider("Icons")]
    public class WpfIconController : IconController, IPixelMapperGraphic
    {
        private readonly object iconLock = new object();

        /// <summary>
        /// Every access goes to the IconLibrary singleton, so icons are shared across the process.
        /// </summary>
        private IconLibrary Library
        {
            get { return IconLibrary.Instance; }
        }

        public override void Reset()
        {
            base.Reset();
            // Throw away any icons stored from a previous session, 
            // to make way for the TitanId values sent by Titan
            IconLibrary.Instance.PurgeWorkingSet();
        }

        /// <summary>
        /// Serialises the library icon as UTF-8 XML, with no byte-order mark or declaration, and
        /// stores it on the server. Returns the server id, or 0 if the library has no icon with
        /// this id or its type cannot be saved.
        /// </summary>
        public override int StoreIconToTitan(string iconId)
        {
            lock (iconLock)
            {
                ScribbleIcon icon = Library.Get(iconId);
                if (icon != null)
                {
                    AcwScribbleIcon acwIconData = new AcwScribbleIcon
                    {
                        Id = new AcwGraphicId(iconId),
                    };

                    using (MemoryStream ms = new MemoryStream())
                    {
                        XmlWriter writer = XmlWriter.Create(ms,
                            new System.Xml.XmlWriterSettings
                            {
                                Encoding = new System.Text.UTF8Encoding(false),
                                Indent = false,
                                OmitXmlDeclaration = true
                            });
                        {
                            // An icon type that cannot be saved is not sent; 0 is returned
                            // instead.
                            try
                            {
                                icon.Save(writer);
                            }
                            catch (NotSupportedException)
                            {
                                return 0;
                            }
                        }
                        // Close flushes the writer into the stream; reading ms before this could
                        // return incomplete XML.
                        writer.Close();

                        acwIconData.Data = ms.ToArray();
                    }

                    // Each store call uses a fresh session token, and the info item for the
                    // returned id is refreshed asynchronously so local state picks up the stored
                    // icon.
                    int titanId = TitanIcons.SetIcon(Session.CreateToken(), acwIconData);
                    UpdateInfoItemAsync(titanId);
                    return titanId;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the same id when the icon is missing or already uses that mode. Otherwise it
        /// copies the icon with CreateFromExtant and sets the mode on the copy only, so callers
        /// must switch to the returned id.
        /// </summary>
        public override string SetIconScalingMode(string iconId, IconScalingMode scalingMode)
        {
            lock(iconLock)
            {
                ScribbleIcon siIcon = Library.Get(iconId);
                if (siIcon == null || siIcon.ScalingMode == scalingMode)
                    return iconId;

                ScribbleIcon siNewIcon = Library.CreateFromExtant(siIcon);
                siNewIcon.ScalingMode = scalingMode;

                return siNewIcon.Id;

            }
        }

        /// <summary>
        /// Builds a standalone ScribbleIcon instead of loading it into the library's working set.
        /// Null input or data, or an unsupported icon type, gives null; malformed XML throws from
        /// xml.Load.
        /// </summary>
        public static ScribbleIcon LoadIcon(AcwScribbleIcon acwIconData)
        {
            if (acwIconData?.Data == null)
            {
                return null;
            }

            var xml = new XmlDocument();

            using (MemoryStream ms = new MemoryStream(acwIconData.Data))
            {
                xml.Load(ms);
            }
            
            try
            {
                return new ScribbleIcon(xml.DocumentElement);
            }
            catch (NotSupportedException)
            {
            }

            return null;
        }

        protected override StateInfo CreateInfoItem()
        {
            return new WpfIconStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            lock(iconLock)
            {
                // The direct cast throws for another StateInfo type, so the null check only covers
                // a null info.
                WpfIconStateInfo w = (WpfIconStateInfo)info;
                if (w != null)
                {
                    try
                    {
                        AcwScribbleIcon acwIconData = TitanIcons.GetIcon(id);

                        XmlDocument xml = new XmlDocument();

                        using (MemoryStream ms = new MemoryStream(acwIconData.Data))
                        {
                            xml.Load(ms);
                        }

                        ScribbleIcon icon = null;

                        try
                        {
                            // An unsupported icon type leaves IconData null, but OnUpdated is
                            // still raised so listeners see the change.
                            icon = Library.LoadIconToWorkingSet(xml.DocumentElement);
                        }
                        catch (NotSupportedException)
                        {
                        }

                        w.IconData = icon;
                        w.OnUpdated();
                    }
                    catch (FaultException<TitanNotFoundException> notFound)
                    {
                        // An icon the server no longer has is logged as information and removed
                        // from the session; a communication failure is only logged and the item is
                        // kept.
                        ExceptionManager.LogException(notFound, TraceEventType.Information);

                        // Remove it from the session
                        InfoItemDeleted(id);
                    }
                    catch (CommunicationException e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Warning);
                    }
                }
            }
            
        }

        public static ImageSource GetImage(AcwScribbleIcon acwIconData)
        {
            return LoadIcon(acwIconData)?.ImageSourceHighResolution;
        }

        [MenuAction("GetImageSourceFromStore")]
        public AcwScribbleIcon GetImageSourceFromStore(object graphicId)
        {
            // The id is converted outside the lock; ids of 0 or below return null without
            // contacting the server, and any failure is logged as an error and returns null.
            int titanId = AcwGraphicId.ConvertToTitanId(graphicId);

            lock (iconLock)
            {
                if (titanId <= 0) return null;
                try
                {
                    return this.TitanIcons.GetIcon(titanId);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
            return null;
        }

        #region IPixelMapperGraphic
        /// <summary>
        /// Implementation of the IPixelMapperGraphic interface
        /// </summary>
        System.Windows.Media.ImageSource IPixelMapperGraphic.GetImageSourceFromStore(int titanId)
        {
            if (titanId == 0) return null;

            try
            {
                // A missing info item or missing icon data throws NullReferenceException here,
                // which the catch turns into null.
                return (GetIconInfo(titanId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate) as WpfIconStateInfo).IconData.ImageSourceHighResolution;
            }
            catch (Exception x)
            {
                // This class lacks the context to handle these exceptions
                // properly, so log and suppress them here.
                ExceptionManager.LogException(x, TraceEventType.Error);
                return null;
            }
        }
        #endregion IPixelMapperGraphic

        public override void GetCurrentIconId(string propertyId)
        {
            // Pushes the static TransferIconId into the given menu property, skipping the set when
            // the value already matches.
            string iconId = (string)Provider.GetProperty(propertyId).Value;
            if (iconId != IconLibrary.TransferIconId)
                Provider.SetProperty(propertyId, IconLibrary.TransferIconId);
        }

        public override void SetCurrentIconId(string iconId)
        {
            IconLibrary.TransferIconId = iconId;
        }

        public override int StoreColourIcon(List<Color> colourList)
        {
            List<IconLibrayColor> iconColors = new List<IconLibrayColor>();
            foreach(Color color in colourList)
            {
                // Copies each colour's alpha, red, green and blue channels into the library's
                // colour type.
                IconLibrayColor newColor = new IconLibrayColor(color.A, color.R, color.G, color.B);
                iconColors.Add(newColor);
            }
            // An empty list returns 0 before the library is called; a null icon also returns 0,
            // and otherwise the result is the server id from StoreIconToTitan, which may itself be
            // 0.
            if (iconColors.Count == 0) return 0;

            ScribbleIcon icon = IconLibrary.Instance.CreateFromColours(iconColors);
            if (icon == null) return 0;

            return StoreIconToTitan(icon.Id);
        }

        public override int CreateIconFromStream(Stream swatch)
        {
            // A stream the library cannot turn into an icon returns 0; otherwise the icon is
            // stored at once and its server id is returned.
            ScribbleIcon icon = IconLibrary.Instance.CreateFromStream(swatch);
            if (icon == null) return 0;

            return StoreIconToTitan(icon.Id);
        }
    }
}
