/*
 * Holds one page of attribute editor options and the ids of the controls the page covers, and
 * builds a display label from the options' own labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Screens.Touch.Controls.AttributeEditor;


namespace Weltezo.Screens.Touch.Controls
{
    public class AttributeEditorPageViewModel : Weltezo.General.WpfControlLibrary.ViewModelBase
    {
		private String label = String.Empty;
		private Converter<IAttributeEditorOption, string> LabelConverter;

        public AttributeEditorPageViewModel()
        {
			LabelConverter = GetOptionLabel;
            Controls = new List<IAttributeEditorOption>();
            CoveredControlIds = new List<Int32>();
        }

        public String Label
        {
            get { return label; }
            set
            {
                if (label != value)
                {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }
        }

        internal List<IAttributeEditorOption> Controls { get; set; }

        /// <summary>
        /// Label is not recomputed when Controls changes, so call this after editing the list.
        /// Options labelled Pan and Tilt give Pan, a newline, then Tilt; an empty list gives an
        /// empty string.
        /// </summary>
        public void UpdateLabel() {
            Label = string.Join("\n", Controls.ConvertAll(LabelConverter).ToArray());
        }

        private String GetOptionLabel(IAttributeEditorOption option) {
            return option.Label;
        }

        public List<Int32> CoveredControlIds { get; set; }
    }
}
