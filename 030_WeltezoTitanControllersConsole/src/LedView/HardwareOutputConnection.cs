/*
 * Base for a link between one output merger and one input socket of a hardware group. It only
 * stores both references, which are set in the constructor and exposed to subclasses through
 * protected properties.
 */
namespace Weltezo.Titan.Controllers.Console.LedView
{
    /// <summary>
    /// An output connection between a single output and a single input socket 
    /// </summary>
    public abstract class HardwareOutputConnection
    {
        private HardwareOutputConnectionMerger merger;

        private HardwareGroup.InputSocket socket;

        public HardwareOutputConnection(HardwareOutputConnectionMerger output, HardwareGroup.InputSocket socket)
        {
            this.Merger = output;
            this.Socket = socket;
        }

        protected HardwareOutputConnectionMerger Merger
        {
            get { return this.merger; }
            set { merger = value; }
        }

        protected HardwareGroup.InputSocket Socket
        {
            get { return socket; }
            set { socket = value; }
        }
    }
}
