/*
 * View model for a placeholder attribute control with an empty Name. It reports
 * BlankAttributeControl as its control type and applies no bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.BlankControl
{
    class BlankAttributeControlViewModel: AttributeControlViewModel
    {
        public BlankAttributeControlViewModel()
        {
            Name = "";
        }

        /// <summary>
        /// Static, so every instance of this view model shares one cached template, which the
        /// Template property reads and writes.
        /// </summary>
        static DataTemplate template = null;

        protected override Type UserControlType
        {
            get
            {
                return typeof(BlankAttributeControl);
            }
        }

        protected override DependencyProperty UserControlBindingProperty
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        protected override void SetBindings(FrameworkElementFactory controlFactory)
        {
        }

        protected override DataTemplate Template
        {
            get
            {
                return template;
            }
            set
            {
                template = value;
            }
        }

    }
}
