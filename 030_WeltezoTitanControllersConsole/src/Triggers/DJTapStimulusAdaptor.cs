/*
 * Links trigger keys to deck bindings on the DJ controller: arming a key binds the deck named by
 * that key to the master of the action's target handle, and disarming unbinds that deck. Both go
 * through the static DJTapController and do nothing while it is null. GetData returns empty event
 * arguments, and saving and loading write and read nothing.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PioneerDJ;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class DJTapStimulusAdaptor : ITriggerStimulusAdaptor
    {
        public const string TypeIdString = "DJTapStimulusAdaptor";

        /// <summary>
        /// our global link to the DJTapController.
        /// </summary>
        public static PioneerDJController DJTapController;

        #region ITriggerStimulusAdaptor Members

        public string TypeId
        {
            get { return TypeIdString; }
        }

        public TriggerEventArgs GetData(Stimulus stimulus)
        {
            return new TriggerEventArgs();
        }

        public void Arm(string key, ITriggerAction action)
        {
            // The action must be a TriggerHandleAction whose target is a ScaleableMasterHandle;
            // this is resolved before the controller and key are checked.
            var handle = (action as TriggerHandleAction).TargetHandle as ScaleableMasterHandle;

            DjTapDeckNames deck;
            // Spaces are removed before parsing, so a key written with spaces can match an enum
            // name written without them; the parsed enum value is used as the deck number.
            if (DJTapController != null && Enum.TryParse(key.Replace(" ", ""), out deck))
            {
                DJTapController.BindDeckToMaster((int) deck, handle.Master);
            }
        }

        public void Disarm(string key)
        {
            DjTapDeckNames deck;
            // A key that names no deck is ignored, as in Arm.
            if (DJTapController != null && Enum.TryParse(key.Replace(" ", ""), out deck))
            {
                DJTapController.UnBindDeckFromMaster((int) deck);
            }
        }

        #endregion

        #region Serialisation

        public void Save(XmlWriter writer)
        {
        }

        public void Load(XPathNavigator node)
        {
        }

        #endregion
    }
}
