using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// A layer of an effect (an element holding elements): its elements and its colour mix, or
    /// the master's mix when UseMaster is set.
    /// </summary>
    public class LayerInfo : ElementInfo
    {
        public const string ItemTypeId = "Layer";

        [MenuProperty("UseMaster")]
        private readonly MenuProperty<bool> useMaster = new MenuProperty<bool>(false) { Persist = true };

        [MenuProperty("Red")]
        private readonly MenuProperty<double> red = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Green")]
        private readonly MenuProperty<double> green = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Blue")]
        private readonly MenuProperty<double> blue = new MenuProperty<double>(1.0) { Persist = true };

        public LayerInfo()
        {
            RegisterChildren("elements", Elements);
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public IList<ElementInfo> Elements { get; } = new List<ElementInfo>();

        public bool UseMaster
        {
            get => useMaster.Value;
            set => useMaster.Value = value;
        }

        public double Red
        {
            get => red.Value;
            set => red.Value = value;
        }

        public double Green
        {
            get => green.Value;
            set => green.Value = value;
        }

        public double Blue
        {
            get => blue.Value;
            set => blue.Value = value;
        }

        public void AddElement(ElementInfo element)
        {
            AddChild(Elements, element);
        }

        /// <summary>
        /// Removes the element with this id; false when the layer has none.
        /// </summary>
        public bool DeleteElement(int elementId)
        {
            var element = Elements.FirstOrDefault(e => e.Id == elementId);
            return element != null && RemoveChild(Elements, element);
        }
    }
}
