/*
 * Carries a level change on one sACN DMX address as a trigger stimulus; the absolute address
 * serves as the index, there is no group, and SAcnStimulusAdaptor builds the key from universe and
 * address.
 */
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class SAcnChangeEvent : Stimulus
    {
        #region Properties

        public override IEnumerable<string> Keys
        {
            get { return SAcnStimulusAdaptor.GetKeys(this); }
        }

        public DmxAssignment Address { get; set; }

        /// <summary>
        /// Passed through unchanged as the trigger level by SAcnStimulusAdaptor.GetData.
        /// </summary>
        public int RawLevel { get; set; }

        public override string ClassName
        {
            get { return "sACN"; }
        }

        public override string Group
        {
            get { return PanelItem.NoGroupValue; }
        }

        public override int Index
        {
            get { return Address.AbsoluteAddress(); }
        }
        #endregion
    }
}
