/*
 * Header view model for one channel-grid column. Assigning a control's information copies its name
 * into the displayed content and its group into AttributeGroup. The display style decides the two
 * secondary labels. Selected is the only property here that raises its own change notification.
 */
namespace Weltezo.Screens.Touch.Controls.ChannelGrid
{
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Acw.Titan;

    using System;

    public class ChannelGridColumnHeaderViewModel : DualContent<string>
    {
        #region Control Id

        private FixtureControlInformation controlInfo;
        public FixtureControlInformation RepresentitiveControlInfo
        {
            get
            {
                return controlInfo;
            }
            // Assigning null, or the same instance, leaves Content and AttributeGroup at their
            // previous values; only a different non-null value copies them across.
            set
            {
                if (controlInfo != value)
                {
                    controlInfo = value;

                    if (controlInfo != null)
                    {
                        Content = controlInfo.Name;
                        AttributeGroup = controlInfo.Group;
                    }
                }
            }
        }

        #endregion

        #region Attribute Group

        private AcwRecordMask attributeGroup;
        /// <summary>
        /// Holds a copy taken when RepresentitiveControlInfo was assigned, unlike Group below,
        /// which reads the current control information each time. Setting it raises no change
        /// notification.
        /// </summary>
        public AcwRecordMask AttributeGroup
        {
            get
            {
                return attributeGroup;
            }
            set
            {
                attributeGroup = value;
            }
        }

        /// <summary>
        /// Requires RepresentitiveControlInfo to be set: the getter dereferences it without a null
        /// check, as Group does.
        /// </summary>
        public int ControlId
        {
            get
            {
                return this.RepresentitiveControlInfo.Id;
            }
        }

        #endregion

        #region Attributes

        public AcwRecordMask Group
        {
            get
            {
                return RepresentitiveControlInfo.Group;
            }
        }

        private bool selected;
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        private ControlDisplayStyles displayOption = ControlDisplayStyles.Levels;
        public ControlDisplayStyles DisplayOption
        {
            get
            {
                return displayOption;
            }
            set
            {
                if (displayOption != value)
                {
                    displayOption = value;
                    OnDisplayOptionChanged();
                }
            }
        }

        /// <summary>
        /// InTimes and ProgrammerTimes both give the two labels "D" and "F"; every other style,
        /// including Levels, gives empty strings. This runs only when the style actually changes,
        /// so the labels keep whatever the base type holds until the first change away from Levels.
        /// </summary>
        private void OnDisplayOptionChanged()
        {
            Dual1Content = DisplayOption == ControlDisplayStyles.InTimes || DisplayOption == ControlDisplayStyles.ProgrammerTimes ? "D" : string.Empty;
            Dual2Content = DisplayOption == ControlDisplayStyles.InTimes || DisplayOption == ControlDisplayStyles.ProgrammerTimes ? "F" : string.Empty;
        }

        #endregion
    }
}
