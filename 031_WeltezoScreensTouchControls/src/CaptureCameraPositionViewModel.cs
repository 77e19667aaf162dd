/*
 * Exposes a camera-position handle's info as CaptureCameraPositionStateInfo, and on each info
 * update copies TitanId from the handle when it is a CaptureCameraPositionHandle, before the base
 * update runs.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Screens.Touch.ViewModels;
    using Weltezo.Titan.Controllers.Console.CaptureVisualiser;

    public class CaptureCameraPositionViewModel : HandleViewModel
    {
        public CaptureCameraPositionStateInfo PositionInfo
        {
            get
            {
                // A plain cast: Info of another type throws here, and a null Info yields null.
                return (CaptureCameraPositionStateInfo)this.Info;
            }
        }
        
        protected override void OnInfoUpdated()
        {
            var handle = Handle as CaptureCameraPositionHandle;
            
            if (handle != null)
            {
                TitanId = handle.TitanId;
            }

            base.OnInfoUpdated();
        }
    }
}
