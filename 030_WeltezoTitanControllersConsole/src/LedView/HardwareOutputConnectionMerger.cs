namespace Weltezo.Titan.Controllers.Console.LedView
{
    /// <summary>
    /// Each hardware group contains a list of mergers, one for each of its indexed outputs. This is an abstract representation
    /// and is adapted by use.
    /// 
    /// This merger is intended to handle the combining of all the inputs linked to the output for its particular item identity
    /// and to construct the data to be sent to the panel item.
    /// 
    /// It should also re-sample the state of all the inputs periodically in case any single event was lost.
    /// </summary>
    public abstract class HardwareOutputConnectionMerger
    {
        private string itemClass;
        private string itemGroup;
        private int itemIndex;

        private PanelItemDecoder panelItemDecoder;
        
        /// <summary>
        /// Class, group and index name the single panel item this merger drives; none of them are
        /// checked here.
        /// </summary>
        public HardwareOutputConnectionMerger(PanelItemDecoder panel, string itemClass, string itemGroup, int itemIndex)
        {
        	this.Panel = panel;
            this.ItemClass = itemClass;
            this.ItemGroup = itemGroup;
            this.ItemIndex = itemIndex;
        }

        public string ItemClass
        {
            get { return itemClass; }
            set { itemClass = value; }
        }

        public string ItemGroup
        {
            get { return itemGroup; }
            set { itemGroup = value; }
        }

        public int ItemIndex
        {
            get { return itemIndex; }
            set { itemIndex = value; }
        }

        public PanelItemDecoder Panel
        {
            get { return panelItemDecoder; }
            set { panelItemDecoder = value; }
        }

        /// <summary>
        /// Each subclass decides how its inputs are combined and what forceChange means when
        /// sending to the item.
        /// </summary>
        protected abstract void UpdateOutput(bool forceChange);
    }
}
