/*
 * Turns a set of fixture controls into banks of editor option groups. A single shared instance
 * registers a fixed list of modules when it is constructed. ClassifyControls asks every module for
 * candidate groups and orders them by descending weight. It then greedily keeps each group whose
 * covered controls don't overlap controls already taken. The kept groups are reordered by bank and
 * by the wheel of their first covered control, and runs of groups with the same bank are collected
 * into one AttributeEditorBank.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker;
using Weltezo.Screens.Touch.Controls.AttributeEditor.Intensity;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer;
using Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer.ImageControl;
using Weltezo.Screens.Touch.Controls.AttributeEditor.Position;
using Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor

{
    class ControlClassifier
    {
        /// <summary>
        /// Created when the class is first used. The constructor is protected, so outside code
        /// reaches the instance only through Classifier.
        /// </summary>
        private static ControlClassifier singletonInstance = new ControlClassifier();
        public static ControlClassifier Classifier
        {
            get
            {
                return singletonInstance;
            }
        }

        private System.Comparison<AttributeEditorOptionGroup> OptionGroupComparer;

        protected ControlClassifier()
        {
            this.OptionGroupComparer = CompareGroups;
            this.Modules = new Dictionary<string, IAttributeModule>();
            RegisterModules();
        }

        protected void RegisterModules()
        {
            RegisterModule(new UniversalAttributeModule());
            RegisterModule(new ColourPickerAttributeModule());
            RegisterModule(new BladeAndKeystoneModule());
            RegisterModule(new LookupControlAttributeModule());
            RegisterModule(new MidiTimeControlAttributeModule());
            RegisterModule(new ImageControlAttributeModule());
            RegisterModule(new PositionModule());
            RegisterModule(new IntensityModule());
        }

        public Dictionary<string, IAttributeModule> Modules { get; set; }

        public void RegisterModule(IAttributeModule module)
        {
            // Dictionary.Add throws on a duplicate key, so two modules with the same Id can't both
            // be registered.
            this.Modules.Add(module.Id, module);
        }

        public IAttributeModule GetModule(string moduleId)
        {
            // The indexer throws KeyNotFoundException for an id that was never registered.
            return this.Modules[moduleId];
        }

        public List<AttributeEditorBank> ClassifyControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            List<AttributeEditorOptionGroup> allOptionGroups = new List<AttributeEditorOptionGroup>();

            foreach (IAttributeModule module in this.Modules.Values)
            {
                allOptionGroups.AddRange(module.MatchControls(controls, ghostControls));
            }

            // Uses AttributeEditorOptionGroup.CompareTo, so heavier groups claim their controls
            // first. List.Sort is unstable, so the order among groups of equal weight is not
            // fixed.
            allOptionGroups.Sort();

            Set<FixtureControlStateInfo> usedControls = new Set<FixtureControlStateInfo>();

            List<AttributeEditorOptionGroup> selectedOptionGroups = new List<AttributeEditorOptionGroup>();

            foreach (AttributeEditorOptionGroup selectedGroup in allOptionGroups)
            {
                // Greedy selection example: a weight-2 group covers controls A and B, and a
                // weight-1 group covers B. The second group is skipped because B is already used.
                if (Algorithms.DisjointSets(selectedGroup.CoveredControls, usedControls))
                {
                    selectedOptionGroups.Add(selectedGroup);
                    usedControls.AddMany(selectedGroup.CoveredControls);
                }
            }

            // Reorders the kept groups for display, by bank and then by wheel, so that each bank's
            // groups sit next to each other for the loop below.
            selectedOptionGroups.Sort(OptionGroupComparer);

            List<AttributeEditorBank> bankList = new List<AttributeEditorBank>();
            AttributeEditorBank currentBank = null;
            // No group may carry AttributeBankNames.All. The loop starts with that value and no
            // bank, so such a first group would open none.
            AttributeBankNames currentBankType = AttributeBankNames.All;

            foreach (AttributeEditorOptionGroup group in selectedOptionGroups)
            {
                // A new bank opens whenever the bank type changes. Because the groups are sorted
                // by bank, each bank type yields one AttributeEditorBank. Empty input gives an
                // empty list.
                if(group.AttributeBank != currentBankType)
                {
                    currentBank = new AttributeEditorBank();
                    bankList.Add(currentBank);
                    currentBankType = group.AttributeBank;
                }

                currentBank.Add(group);
            }

            return bankList;
        }

        /// <summary>
        /// Compares the AttributeBank enum values first, then the Wheel of each group's first
        /// covered control. Every group must cover at least one control, because First throws on an
        /// empty list.
        /// </summary>
        private int CompareGroups(AttributeEditorOptionGroup a, AttributeEditorOptionGroup b)
        {
            if (a.AttributeBank != b.AttributeBank)
            {
                return a.AttributeBank.CompareTo(b.AttributeBank);
            }
            return a.CoveredControls.First().ControlInfo.Wheel.CompareTo(b.CoveredControls.First().ControlInfo.Wheel);
        }
    }
}
