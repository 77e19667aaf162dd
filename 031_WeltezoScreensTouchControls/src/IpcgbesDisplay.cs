/*
 * Displays a list of attribute groups as IpcgbesMask items and marks which one is selected and
 * which hold programmer values. Layout properties pushed into OnPropertiesChanged supply the
 * current group, editor, menu manager, wheel stride, display style and three programmer masks. The
 * selection and programmer state are then applied through queued dispatcher calls that set flags
 * on the matching items. Clicking an item fires the registered "IpcgbesDisplay.GroupSelected"
 * event, carrying the group's numeric value, through the action provider.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Attribute group bank display
    /// </summary>
    [LayoutControl("IpcgbesMask")]
    public class IpcgbesDisplay : SkinableScreenControl
    {
        /// <summary>
        /// Filled with the names of AttributeBankNames, ordered by their underlying values.
        /// </summary>
        private List<String> BankNames;
        private MenuManager menus;
        private EditorController editor;
        private DisplayStyles displayStyle;
        /// <summary>
        /// The programmer masks last read from the layout properties; the automation peer also
        /// reports them in its status.
        /// </summary>
        AcwRecordMask liveMask;
        AcwRecordMask abMask;
        AcwRecordMask blindMask;

        static IpcgbesDisplay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IpcgbesDisplay), new FrameworkPropertyMetadata(typeof(IpcgbesDisplay)));
        }

        /// <summary>
        /// Replacing the provider disposes the previous one first, so assigning null in Dispose
        /// releases the current provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }

            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        /// <summary>
        /// Kept as a dependency property so templates can bind to the group dictionary. Replacing
        /// the dictionary notifies bindings, while each IpcgbesMask announces its own flag changes.
        /// </summary>
        public static DependencyProperty AttributeGroupListProperty = DependencyProperty.Register("AttributeGroupList", typeof(Dictionary<AcwRecordMask, IpcgbesMask>), typeof(IpcgbesDisplay));
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Defaults to 3 and is replaced only when the layout supplies an integer "WheelStride".
        /// </summary>
        int WheelStride = 3;

        public IpcgbesDisplay()
        {
            // The group dictionary is built before the event is registered and before any layout
            // properties arrive, so later lookups by mask find these eight entries.
            CreateAttributeMask();
            RegisterInterfaces();
        }

        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("IpcgbesDisplay.GroupSelected");
        }

    

        private void CreateAttributeMask()
        {
            // Every group starts with no programmer state and not current; GetProgrammerMask and
            // the selection methods change these flags later.
            AttributeGroupList = new Dictionary<AcwRecordMask, IpcgbesMask>();
            AttributeGroupList.Add(AcwRecordMask.Position, new IpcgbesMask(AcwRecordMask.Position, false, false));
            AttributeGroupList.Add(AcwRecordMask.Colour, new IpcgbesMask(AcwRecordMask.Colour, false, false));
            AttributeGroupList.Add(AcwRecordMask.Beam, new IpcgbesMask(AcwRecordMask.Beam, false, false));
            AttributeGroupList.Add(AcwRecordMask.Gobo, new IpcgbesMask(AcwRecordMask.Gobo, false, false));
            AttributeGroupList.Add(AcwRecordMask.AttributeImage, new IpcgbesMask(AcwRecordMask.AttributeImage, false, false));
            AttributeGroupList.Add(AcwRecordMask.AttributeVideo, new IpcgbesMask(AcwRecordMask.AttributeVideo, false, false));
            AttributeGroupList.Add(AcwRecordMask.AttributeShapers, new IpcgbesMask(AcwRecordMask.AttributeShapers, false, false));
            AttributeGroupList.Add(AcwRecordMask.Special, new IpcgbesMask(AcwRecordMask.Special, false, false));
            BankNames = new List<String>(Enum.GetNames(typeof(AttributeBankNames)));
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (Properties != null)
            {
                if (Properties.ContainsKey("CurrentGroup"))
                {
                    // Assigning through the setter queues a clear of the old group's items, and
                    // the next line queues marking the new group. Both run at Normal priority in
                    // queued order, so items that overlap both groups end up marked.
                    CurrentSelectedGroup = (AcwRecordMask)Properties["CurrentGroup"].Value;
                    SetPropertyOnPropertyChanged(CurrentSelectedGroup);
                }
                if (Properties.ContainsKey("Editor"))
                {
                    Editor = (EditorController)Properties["Editor"].Value;
                }
                if (Properties.ContainsKey("MenuManager"))
                {
                    Menus = (MenuManager)Properties["MenuManager"].Value;
                }

                // The type check means a missing or non-integer value leaves the current stride
                // unchanged.
                if (Properties.ContainsKey("WheelStride") && Properties["WheelStride"].Value is int)
                {
                    WheelStride = (int)(Properties["WheelStride"].Value);
                }

                if (Properties.ContainsKey("DisplayStyle") && Properties["DisplayStyle"].Value is string)
                {

                    // Enum.Parse throws for a string that names neither Normal nor HiRes.
                    DisplayStyle = (DisplayStyles)Enum.Parse(typeof(DisplayStyles), (string)Properties["DisplayStyle"].Value);
                }

                // Deferred to the dispatcher, so the programmer flags are applied after this
                // method returns and after the selection updates queued above.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidHandler(GetProgrammerMask));
            }
        }

        public MenuManager Menus
        {
            get { return menus; }
            set
            {
                menus = value;
            }
        }

        public EditorController Editor
        {
            get { return editor; }
            set
            {
                editor = value;
            }
        }

        public DisplayStyles DisplayStyle
        {
            get { return displayStyle; }
            set
            {
                displayStyle = value;
            }
        }

        private void GetProgrammerMask()
        {
            // All three masks must be present; if any is missing, the items keep their previous
            // programmer flags.
            if (Properties != null && Properties.ContainsKey("LiveProgrammerMask") && Properties.ContainsKey("ABProgrammerMask") && Properties.ContainsKey("BlindProgrammerMask"))
            {
                this.liveMask = (AcwRecordMask)Properties["LiveProgrammerMask"].Value;
                this.abMask = (AcwRecordMask)Properties["ABProgrammerMask"].Value;
                this.blindMask = (AcwRecordMask)Properties["BlindProgrammerMask"].Value;

                foreach (KeyValuePair<AcwRecordMask, IpcgbesMask> kvp in AttributeGroupList)
                {
                    // A group counts as in the programmer if it overlaps any of the three masks,
                    // and SetInProgrammer then ranks AB above blind above live. For example, with
                    // Colour in abMask only, inLive and inAB are both true, and only
                    // InAbProgrammer ends up set.
                    var inLiveProgrammer = ((kvp.Key & liveMask) > 0 || (kvp.Key & abMask) > 0 || (kvp.Key & blindMask) > 0);
                    var inABProgrammer = ((kvp.Key & abMask) > 0);
                    var inBlindProgrammer = ((kvp.Key & blindMask) > 0);
                    kvp.Value.SetInProgrammer(inLiveProgrammer, inABProgrammer, inBlindProgrammer);
                }
            }
        }

        private void SetPropertyOnPropertyChanged(AcwRecordMask group)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(_ =>
            {

                SetCurrentSelectedBank(group, true);
            }), group);
        }

        private void SetCurrentSelectedBank(AcwRecordMask group, bool state)
        {
            // Every key sharing at least one bit with the group is affected, so a combined group
            // marks several items and a zero group marks none.
            var selected = AttributeGroupList.Keys.Where(m => (m & group) != 0);

            foreach (var m in selected)
            {
                AttributeGroupList[m].IsCurrentMask = state;
            }
        }

        private void ResetPropertyOnPropertyChanged(AcwRecordMask group)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(_ =>
            {
                SetCurrentSelectedBank(group, false);
            }), group);
        }

        public Dictionary<AcwRecordMask, IpcgbesMask> AttributeGroupList
        {
            get { return (Dictionary<AcwRecordMask, IpcgbesMask>)GetValue(AttributeGroupListProperty); }
            set { SetValue(AttributeGroupListProperty, value); }
        }

        private AcwRecordMask currentSelectedGroup;

        public AcwRecordMask CurrentSelectedGroup
        {
            get { return currentSelectedGroup; }
            set
            {
                // On a change, the old group's items are queued for clearing; the initial default
                // value matches no key, so the first change clears nothing.
                if (currentSelectedGroup != value)
                {
                    ResetPropertyOnPropertyChanged(currentSelectedGroup);
                }
                currentSelectedGroup = value;
            }
        }

        public enum DisplayStyles
        {
            Normal,
            HiRes
        };

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (e.OriginalSource is UIElement)
            {
                // Walks up the visual tree from the clicked element to its list item, so a click
                // on any part of an item's template counts.
                ListBoxItem item = ((DependencyObject)e.OriginalSource).FindVisualParent<ListBoxItem>();
                if (item != null)
                {
                    IpcgbesMask mask = item.Content as IpcgbesMask;

                    // The group is sent as its integer value under the parameter name "Group".
                    ContextExecutor.FireEvent("IpcgbesDisplay.GroupSelected", new ActionParameter("Group", (Int32)mask.IpcgbesMaskItem));
                }
            }
        }

        public override void Dispose()
        {
            // The finally block makes base.Dispose run even if disposing the provider throws.
            try
            {
                Provider = null;
            }
            finally
            {
                base.Dispose();
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Without automation enabled, no peer is created.
            if (CodedUITestHelper.Automatable)
            {
                return new IpcgbesDisplayAutomationPeer(this);
            }
            return null;
        }

        private class IpcgbesDisplayAutomationPeer : FrameworkElementAutomationPeer
        {
            public IpcgbesDisplayAutomationPeer(IpcgbesDisplay owner)
                : base(owner)
            { }

            protected override bool IsControlElementCore()
            {
                return true;
            }

            protected override String GetAutomationIdCore()
            {
                return this.Owner.GetType().Name.ToString();
            }

            protected override String GetNameCore()
            {
                return this.Owner.GetType().Name.ToString();
            }

            protected override String GetItemTypeCore()
            {
                return this.Owner.GetType().ToString();
            }

            protected override String GetItemStatusCore()
            {
                var liveMask = (this.Owner as IpcgbesDisplay).liveMask;
                var abMask = (this.Owner as IpcgbesDisplay).abMask;
                var blindMask = (this.Owner as IpcgbesDisplay).blindMask;
                // FirstBankFromGroup maps the current group to a bank value, and one is added to
                // it before it is reported.
                Int32 currentGroup = (Int32)AttributeGroup.FirstBankFromGroup((this.Owner as IpcgbesDisplay).CurrentSelectedGroup) + 1;

                // Produces text such as
                // "LiveMask[...];ABMask[...];BlindMask[...];CurrentSelectedGroup[n]", with each
                // mask written by its enum formatting.
                return String.Format("LiveMask[{0}];ABMask[{1}];BlindMask[{2}];", liveMask, abMask, blindMask) +
                        String.Format("CurrentSelectedGroup[{0}]", currentGroup);
            }
        }
      }
}
