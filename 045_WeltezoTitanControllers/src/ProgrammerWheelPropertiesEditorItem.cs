/*
 * Stores two editor values in the action provider under keys prefixed with an editor name. A
 * subclass must call RegisterInterfaces first, which sets the prefix and registers both keys.
 * After that, the two properties read and write through the provider by those keys.
 */
using Weltezo.Titan.Controllers.Editor.Selection;

namespace Weltezo.Titan.Controllers
{
    public abstract class ProgrammerWheelPropertiesEditorItem : ProgrammerEditorItem
    {
        /// <summary>
        /// Stays empty until RegisterInterfaces runs, so any earlier access uses unprefixed keys
        /// such as ".CurrentElementId".
        /// </summary>
        private string EditorName = string.Empty;

        public ProgrammerWheelPropertiesEditorItem(FixtureController fixtures, ContextFixtureSelectionEditor selection)
               : base(fixtures, selection)
        {
        }

        protected void RegisterInterfaces(string editorName)
        {
            this.EditorName = editorName;

            this.Provider.RegisterProperty(this.EditorName + ".CurrentNumericPropertyId", null);
            // With editorName "Wheel", this registers the key "Wheel.CurrentElementId" with the
            // starting value 0.
            this.Provider.RegisterProperty(this.EditorName + ".CurrentElementId", 0);
        }

        public string CurrentNumericPropertyId
        {
            get
            {
                return this.Provider.GetPropertyString(this.EditorName + ".CurrentNumericPropertyId");
            }

            set
            {
                this.Provider.SetProperty(this.EditorName + ".CurrentNumericPropertyId", value);
            }
        }

        public int CurrentElementId
        {
            get
            {
                return this.Provider.GetPropertyInteger(this.EditorName + ".CurrentElementId");
            }

            set
            {
                this.Provider.SetProperty(this.EditorName + ".CurrentElementId", value);
            }
        }
    }
}
