/*
 * Presents feature windows from the shared "editor" window stack and lets a tap switch between
 * them. The constructor subscribes to that stack's MenuChanged event and seeds the stack through
 * the FeatureList setter. After that, FeatureList is read back from the stack: up to
 * DisplayFeatures window ids, earliest AddedAt first. FeatureSelectionCommand sets
 * SelectedFeature, which pushes or raises that window. Whenever the stack reports MenuChanged,
 * PropertyChanged is raised for both properties so that bindings re-read them. Dispose removes the
 * handler.
 */
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Stack;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("FeatureSelectionBar")]
    public class FeatureSelectionBar : SkinableScreenControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The number of features to display.
        /// </summary>
        private const int DisplayFeatures = 2;

        /// <summary>
        /// Pairs a window id with the stack. Name is looked up in the stack's library on every read
        /// and is not cached.
        /// </summary>
        public class Feature
        {
            protected WindowStack windowStack;

            protected readonly String featureWindowId;

            public Feature(string featureWindowId, WindowStack stack)
            {
                this.featureWindowId = featureWindowId;
                this.windowStack = stack;
            }

            public string Name => windowStack.Library[FeatureWindowId].Name;

            public string FeatureWindowId => featureWindowId;

        }

        /// <summary>
        /// Created once in the static constructor and bound in each instance's CommandBindings.
        /// </summary>
        public static RoutedUICommand FeatureSelectionCommand;

        static FeatureSelectionBar()
        {
            FeatureSelectionCommand = new RoutedUICommand("Select Feature", "SelectFeature", typeof(FeatureSelectionBar));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureSelectionBar), new FrameworkPropertyMetadata(typeof(FeatureSelectionBar)));
        }

        public FeatureSelectionBar() : base()
        {
            DataContext = this;
            // Instances share the stack stored under the "editor" key with every other user of
            // that key.
            WindowStack = SharedWindowStack.SharedStacks["editor"];
            WindowStack.MenuChanged += WindowStack_MenuChanged;
            // Goes through the FeatureList setter, so construction exits the root or latched menu
            // and pushes this window.
            FeatureList = new[] { new Feature("Windows.Attributes.Editor", WindowStack) };
            CommandBindings.Add(new CommandBinding(FeatureSelectionCommand, OnFeatureSelected));
        }

        public override void Dispose()
        {
            // The WindowStack null check comes before the handler is removed.
            if (WindowStack != null)
            {
                WindowStack.MenuChanged -= WindowStack_MenuChanged;
            }

            base.Dispose();
        }

        public WindowStack WindowStack { get; protected set; }
        public IEnumerable<Feature> FeatureList
        {
            get
            {
                // Builds new Feature objects on every read. For example, AddedAt {A:3, B:1, C:2}
                // yields B and then C.
                return WindowStack.Stack.AddedAt.OrderBy(kvp => kvp.Value).Take(DisplayFeatures).Select(kvp => new Feature(kvp.Key, WindowStack));
            }
            protected set
            {
                WindowStack.ExitRootOrLatched();
                // Processes entries in reverse, so the first entry is pushed or raised last. For
                // [X, Y], Y is handled first and then X.
                foreach(var feature in value.Reverse())
                {
                    WindowStack.PushOrRaise(feature.FeatureWindowId);
                }
            }
        }

        public string SelectedFeature
        {
            // Read live from the stack rather than stored in a field.
            get => WindowStack.CurrentMenuId;
            set => WindowStack.PushOrRaise(value);
        }

        private void WindowStack_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            // Both properties are raised because a stack change can alter the current menu as well
            // as AddedAt.
            NotifyPropertyChanged(nameof(SelectedFeature));
            NotifyPropertyChanged(nameof(FeatureList));
        }

        private void OnFeatureSelected(object sender, RoutedEventArgs e)
        {
            // Acts only when the command comes from a Control whose DataContext is a Feature, such
            // as a templated item; other sources are ignored.
            if (e.OriginalSource is System.Windows.Controls.Control control)
            {
                if (control.DataContext is Feature feature)
                {
                    SelectedFeature = feature.FeatureWindowId;
                }
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when no property name is passed.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]string property = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion

    }
}
