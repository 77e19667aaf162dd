/*
 * Renders console icons at the device's size and hands them to a subclass that turns them into
 * platform drawables. Each state update fetches the icon rendered at the set width and height,
 * which default to 200 by 80. It stores the icon and its id in a RemoteIconStateInfo, asks the
 * subclass for a drawable, and then raises the update.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Remote
{
    [MenuProvider("Icons")]
    public abstract class RemoteIconController : IconController
    {
        public RemoteIconController()
        {
            DeviceRenderWidth = 200;
            DeviceRenderHeight = 80;
        }

        public override void GetCurrentIconId(string propertyId)
        {
        }

        public override void SetCurrentIconId(string iconId)
        {
        }

        public override int StoreIconToTitan(string iconId)
        {
            return 0; 
        }

        public override int StoreColourIcon(List<System.Drawing.Color> colourList)
        {
            // System.Drawing colours are converted to ARGB integers before a session token and the
            // colour list are passed to the console's colour-icon generator.
            return TitanIcons.GenerateColourIcon(this.Session.CreateToken(null), colourList.Select(c => new AcwColour(c.ToArgb())));
        }

        public override int CreateIconFromStream(Stream swatch)
        {
            return 0; 
        }

        /// <summary>
        /// Called after GraphicData and TitanId are set, so implementations can build their
        /// drawable from them.
        /// </summary>
        protected abstract void GenerateDrawable(RemoteIconStateInfo iconInfo);

        public int DeviceRenderWidth { get; set; }
        public int DeviceRenderHeight { get; set; }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            // A direct cast: an info of any other type throws InvalidCastException, while a null
            // info stays null and is skipped below.
            RemoteIconStateInfo remoteInfo = (RemoteIconStateInfo)info;

            if (remoteInfo != null && this.TitanIcons != null)
            {
                try
                {
                    // The id is set before rendering, so IconId is already right even if the
                    // render call throws.
                    remoteInfo.TitanId = id;
                    AcwGraphic gd = TitanIcons.GetRenderedIcon(id, DeviceRenderWidth, DeviceRenderHeight, AcwGraphicStretchMode.Uniform);
                    remoteInfo.GraphicData = gd;
                    GenerateDrawable(remoteInfo);

                    remoteInfo.OnUpdated();
                }
                catch (System.ServiceModel.FaultException<TitanNotFoundException> e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Information);
                    InfoItemDeleted(id);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning);
                }
            }
        }
    }
}
