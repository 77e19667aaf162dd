/*
 * Holds the data that attribute modules produce when they match fixture controls. An option
 * describes one editor entry, and a group bundles options with the controls it covers, a weight
 * and a bank. A bank is a list of groups. ControlClassifier sorts groups with CompareTo, keeps the
 * ones that don't overlap, and splits them into banks.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    public class AttributeEditorOption : IAttributeEditorOption
    {
        public AttributeEditorOption()
        {
            // Maximising is allowed unless a caller clears it after construction.
            this.MaximiseAllowed = true;
        }

        public string ModuleId { get; set; }
        public string OptionId { get; set; }
        public bool Wide { get; set; }
        public string Label { get; set; }
        public bool Maximised { get; set; }
        public bool MaximiseAllowed { get; set; }
    }

    class AttributeEditorBank : List<AttributeEditorOptionGroup>
    {
        public ICollection<IAttributeEditorOption> GetOptions()
        {
            List<IAttributeEditorOption> allOptions = new List<IAttributeEditorOption>();
            foreach (AttributeEditorOptionGroup group in this)
            {
                // Options come out in group order, then in option order within each group.
                allOptions.AddRange(group.Options);
            }
            return allOptions;
        }
    }

    public class AttributeEditorOptionGroup : System.IComparable<AttributeEditorOptionGroup>
    {
        public AttributeEditorOptionGroup()
        {
            this.Options = new List<IAttributeEditorOption>();
            this.CoveredControls = new List<FixtureControlStateInfo>();
        }

        public List<IAttributeEditorOption> Options { get; protected set; }
        public float Weight { get; set; }
        public List<FixtureControlStateInfo> CoveredControls { get; protected set; }
        public Titan.Controllers.AttributeBankNames AttributeBank { get; set; }
        public int CompareTo(AttributeEditorOptionGroup other)
        {
            // The comparison is reversed (other against this), so groups sort by descending
            // Weight: a weight-2 group comes before a weight-1 group.
            return other.Weight.CompareTo(this.Weight);
        }
    }
}
