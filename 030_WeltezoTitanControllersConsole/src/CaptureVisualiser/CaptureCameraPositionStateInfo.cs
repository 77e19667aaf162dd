/*
 * Gives a typed view of the state info held by the base class: Info reads the base value as a
 * CaptureCameraPosition and writes any value straight back to the base.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.ComponentModel.Design;


using Weltezo.Menus.Property;
using Weltezo.Menus;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Info;
using static Capture.Component;


namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public class CaptureCameraPositionStateInfo : GenericEntityStateInfo
    {
        #region Properties
	
        public CaptureCameraPosition Info
        {
            // The as cast gives null instead of throwing when the base holds some other type or
            // nothing.
            get { return base.Info as CaptureCameraPosition; }
            set { base.Info = value; } 
        }

		#endregion 
    }
}
