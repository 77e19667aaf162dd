/*
 * Exposes a PatternFilteredHandleSelection to the menu system. Two menu properties mirror the
 * selection's Repeat and Enabled flags, and the menu actions forward invert, step, jump and clear
 * commands to it. Assigning PatternSelection moves the RepeatChanged and EnabledChanged
 * subscriptions to the new selection and copies its current flags; after that, changes on the
 * selection update the menu properties. Only Repeat flows back: a menu change to RepeatPattern
 * sets the selection's Repeat, while PatternSelectEnabled can only be set by this class or a
 * subclass.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// Exposes each generic handle selection type.
    /// </summary>
    [MenuProvider("Selection.Context", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Selection.Context.Global", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Selection.Context.Programmer", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Playbacks.Editor.Selection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Programmer.Editor.Selection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Palettes.Editor.Selection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Palette.Selection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("PatchSelection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("AlignSelection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("GroupOrderSelection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("PlaybackFixtureOrderStep", DefaultHandle = "fixtureHandle")]
    [MenuProvider("KeyFrameShapeFixtureSelection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("ShapeFixtureOrder", DefaultHandle = "fixtureHandle")]
    [MenuProvider("GroupEditSelection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Programmer.Include.Selection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Programmer.OnOff.Selection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("PatchSelection", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Bob")]
    public class PatternSelectMenuInterface<THandle> : IDisposable
        where THandle: Handle
    {
        private PatternFilteredHandleSelection<THandle> filteredSelection;

        public PatternFilteredHandleSelection<THandle> PatternSelection
        {
            get => this.filteredSelection;
            set
            {
                // Setting null only removes the handlers; the menu properties keep the last copied
                // values.
                if (this.filteredSelection != value)
                {
                    if (this.filteredSelection != null)
                    {
                        this.filteredSelection.RepeatChanged -= this.filteredSelection_RepeatChanged;
                        this.filteredSelection.EnabledChanged -= this.filteredSelection_EnabledChanged;
                    }

                    this.filteredSelection = value;

                    if (this.filteredSelection != null)
                    {
                        this.filteredSelection.RepeatChanged += this.filteredSelection_RepeatChanged;
                        this.filteredSelection.EnabledChanged += this.filteredSelection_EnabledChanged;

                        this.RepeatPattern = this.PatternSelection.Repeat;
                        this.PatternSelectEnabled = this.PatternSelection.Enabled;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the menu property in step when the selection's Repeat changes from elsewhere.
        /// </summary>
        private void filteredSelection_RepeatChanged(object sender, EventArgs e)
        {
            this.RepeatPattern = this.PatternSelection.Repeat;
        }

        private void filteredSelection_EnabledChanged(object sender, EventArgs e)
        {
            this.PatternSelectEnabled = this.PatternSelection.Enabled;
        }

        /// <summary>
        /// Each instance starts with its own provider; Dispose replaces it with null.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        protected ActionProvider Provider
        {
            get => this.actionProvider;
            set
            {
                // The old provider is disposed before being replaced, so a provider assigned here
                // becomes owned by this instance.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }
                this.actionProvider = value;
            }
        }

        /// <summary>
        /// Registers this instance under the namespace the caller supplies.
        /// </summary>
        public void RegisterInterfaces(string rootNamespace)
        {
            this.Provider.RegisterProvider(this, rootNamespace);            
        }

        [MenuProperty("RepeatPattern", false, MenuAPIVisibility.PrivateAPI)]
        protected readonly MenuProperty<bool> repeatPattern = new MenuProperty<bool>(false);
        public bool RepeatPattern
        {
            get => this.repeatPattern.Value;
            set => this.repeatPattern.Value = value;
        }

        /// <summary>
        /// Pushes a menu change of RepeatPattern to the selection. Like the actions below, this
        /// dereferences PatternSelection, so a selection must be assigned first.
        /// </summary>
        [MenuPropertyChanged("RepeatPattern", "Set Pattern Repeat")]
        protected void RepeatPatternChanged(object sender, EventArgs args)
        {
            this.PatternSelection.Repeat = RepeatPattern;
        }

        [MenuProperty("PatternSelect", false, MenuAPIVisibility.PrivateAPI)]
        protected readonly MenuProperty<bool> patternSelectEnabled = new MenuProperty<bool>(false);
        /// <summary>
        /// Read-only to outside callers; its value comes from the selection's Enabled flag.
        /// </summary>
        public bool PatternSelectEnabled
        {
            get => this.patternSelectEnabled.Value;
            protected set => this.patternSelectEnabled.Value = value;
        }

        /// <summary>
        /// Each action forwards straight to PatternSelection and keeps no state here.
        /// </summary>
        [MenuAction("InvertPattern", "Invert Selection", false, MenuAPIVisibility.PrivateAPI)]
        public void InvertPattern()
        {
            PatternSelection.Invert();
        }

        [MenuAction("PatternNext", "Next Fixture", false, MenuAPIVisibility.PrivateAPI)]
        public void PatternNext()
        {
            PatternSelection.Next();
        }

        [MenuAction("PatternPrevious", "Previous Fixture", false, MenuAPIVisibility.PrivateAPI)]
        public void PatternPrevious()
        {
            PatternSelection.Previous();
        }

        [MenuAction("PatternJumpNext", "Next Fixture", false, MenuAPIVisibility.PrivateAPI)]
        public void PatternJumpNext()
        {
            PatternSelection.JumpNext();
        }

        [MenuAction("PatternJumpPrevious", "Previous Fixture", false, MenuAPIVisibility.PrivateAPI)]
        public void PatternJumpPrevious()
        {
            PatternSelection.JumpPrevious();
        }

        [MenuAction("ClearPatternSelect", "Clear Pattern", false, MenuAPIVisibility.PrivateAPI)]
        public void ClearSelectionPattern()
        {
            PatternSelection.ClearPattern();
        }

        /// <summary>
        /// Detaches the event handlers first, then disposes the provider through the Provider
        /// setter. A second call finds the provider already null and disposes nothing.
        /// </summary>
        public void Dispose()
        {
            this.PatternSelection = null;
            this.Provider = null;
        }
    }
}
