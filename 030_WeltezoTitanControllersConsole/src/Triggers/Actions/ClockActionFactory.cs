using System.Xml.XPath;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.Triggers.Actions
{
    /// <summary>
    /// Builds the actions of saved PioneerDJ clock (BPM) triggers. They are handle actions: the
    /// handle is the master that the deck's tempo drives (DJTapStimulusAdaptor.Arm binds the two).
    /// </summary>
    public class ClockActionFactory : ITriggerActionFactory
    {
        public ITriggerAction CreateInstance(XPathNavigator node)
        {
            return TriggerFactory.HandleActionFactory.CreateInstance(node);
        }
    }
}
