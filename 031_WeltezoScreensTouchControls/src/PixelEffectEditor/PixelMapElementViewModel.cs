/*
 * Base tree node that mirrors one EffectInfoBase source and its children. Assigning Source moves
 * the ElementChanged and PropertyChanged subscriptions to the new object and calls
 * OnSourceElementChanged, where subclasses rebuild their children through SynchroniseChildren.
 * ElementChanged raised on another thread is replayed on the dispatcher captured at construction.
 * Children are matched to sources by position: existing nodes are reused by swapping their Source,
 * new ones are appended with this node's menu system, and surplus ones are disposed from the end.
 */
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Menus;
using Weltezo.Screens.Touch.Controls.TextViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.General.Utilities;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    public class PixelMapElementViewModel : WheelTextInputViewModel, IEffectInfoTreeModel
    {
        /// <summary>
        /// Set from CurrentDispatcher in the constructor, so it belongs to the thread that created
        /// the node.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        public PixelMapElementViewModel(EffectInfoBase source, PixelMapElementViewModel parent)
        {
            Dispatcher = Dispatcher.CurrentDispatcher;

            if (source != null)
            {
                Name = source.GetType().Name;
            }

            // Parent is set before Source because the Source assignment runs
            // OnSourceElementChanged overrides, and those run before any derived constructor body.
            Parent = parent;
            Source = source;
        }

        public event EventHandler DisplayPropertiesInvalidated;

        protected void RaiseDisplayPropertiesInvalidated()
        {
            DisplayPropertiesInvalidated?.Invoke(this, EventArgs.Empty);
        }

        private EffectInfoBase source;
        public EffectInfoBase Source
        {
            get => source;
            set
            {
                // The same reference is ignored, so reassigning the current source neither
                // resubscribes nor resynchronises; assigning null only detaches the old handlers.
                if (source != value)
                {
                    if (source != null)
                    {
                        source.ElementChanged -= source_ElementChanged;
                        source.PropertyChanged -= source_PropertyChanged;
                    }

                    source = value;

                    if (source != null)
                    {
                        source.ElementChanged += source_ElementChanged;
                        source.PropertyChanged += source_PropertyChanged;
                    }

                    OnSourceElementChanged();
                }
            }
        }

        internal virtual IEnumerable<KeyValuePair<EffectInfoBase, MenuProperty>> GetSourceProperties()
        {
            // Needs a non-null Source; each property is cast to MenuProperty and paired with this
            // node's source.
            return Source.GetProperties().Select(p => new KeyValuePair<EffectInfoBase, MenuProperty>(Source, (MenuProperty)p));
        }

        private void source_PropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Forwarded on whatever thread raised it, unlike ElementChanged.
            OnSourcePropertyChanged(e);
        }

        protected virtual void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
        }

        private void source_ElementChanged(object sender, EventArgs e)
        {
            // When raised off the dispatcher's thread, the resync is queued with BeginInvoke and
            // runs after this handler returns.
            if (Dispatcher.CheckAccess())
            {
                OnSourceElementChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnSourceElementChanged));
            }
        }

        protected virtual void OnSourceElementChanged()
        {
        }

        protected ObservableCollection<PixelMapElementViewModel> children = new ObservableCollection<PixelMapElementViewModel>();
        public ObservableCollection<PixelMapElementViewModel> Children => children;

        public PixelMapElementViewModel Parent { get; set; }
        IEffectInfoTreeModel IEffectInfoTreeModel.Parent => Parent;

        /// <summary>
        /// This function syncs two graphs/trees of reference-counted objects, using an HTML-style DOM element collection or
        /// like an int list sync, as an analogy (like diffing source code of two lists of objects)
        /// Reserich projects: React, DomDiff, Longest Ordered Subsequence. (Eugene Myers' Diff).
        /// </summary>
        protected virtual bool SynchroniseChildren<T>(IEnumerable<T> childElements) where T : EffectInfoBase
        {
            // Matching is purely positional. Example: with three children and two elements,
            // children 0 and 1 are refilled and child 2 is disposed and removed. The method
            // returns true only when children were added or removed, not when existing ones merely
            // got new sources.
            var hasChanged = false;

            // Start at the beginning of the source collection:
            var index = 0;

            if (childElements != null)
            {
                // A null sequence skips the loop, so every child is removed.
                foreach (var element in childElements)
                {
                    if (index >= Children.Count)
                    {
                        // If the source index is greater than the number of existing children, add a new element.
                        AddNewChild(element, index);
                        hasChanged = true;
                    }
                    else
                    {
                        // Otherwise, just fill the element contents.
                        FillChild(index, element);
                    }

                    index++;
                }
            }

            // If there is posterior nodes, remove them.
            while (index < Children.Count)
            {
                // Removing from the end keeps earlier indexes valid; each child is disposed before
                // it leaves the collection.
                var oldEffect = Children[Children.Count - 1];
                DisposeChild(oldEffect);
                Children.RemoveAt(Children.Count - 1);
                hasChanged = true;
            }

            return hasChanged;
        }

        protected virtual void DisposeChild<T>(T child) where T : IDisposable
        {
            child.Dispose();
        }

        protected virtual void AddNewChild<T>(T element, int index) where T : EffectInfoBase
        {
            var child = CreateViewModel(element);
            child.SetMenuSystem(MenuEvents, IconController, WheelCount);
            // Within SynchroniseChildren, index never exceeds Children.Count, so appending puts
            // the new child at position index.
            children.Add(child);
        }

        protected virtual void FillChild<T>(int index, T element) where T : EffectInfoBase
        {
            // Reuses the existing node: its Source setter resubscribes and rebuilds that node's
            // subtree when the element differs.
            children[index].Source = element;
        }

        protected virtual PixelMapElementViewModel CreateViewModel(EffectInfoBase element)
        {
            return new PixelMapElementViewModel(element, this);
        }

        protected override void SetChildrenMenuSystem(ContextExecutor menuEvents, WpfIconController icons, int wheelCount)
        {
            WheelCount = wheelCount;
            base.SetChildrenMenuSystem(menuEvents, icons, wheelCount);

            // Passes the same menu system down so the whole subtree shares it; children added
            // later get it through AddNewChild.
            foreach (var child in Children)
            {
                child.SetMenuSystem(menuEvents, icons, wheelCount);
            }
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public virtual ICommand AddRemoveFixtures { get; set; }

        private bool isExpanded = true;
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }

                // Runs even when the value did not change, so expanding any node expands every
                // ancestor up to the root; collapsing does not propagate.
                if (isExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }

        private bool isSelected;
        public virtual bool Selected
        {
            get => isSelected;
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing Source detaches this node's handlers from the source object.
            Source = null;
        }

        /// <summary>
        /// These nodes cannot be text-edited: CanEdit reports false, and the other two members
        /// throw NotSupportedException.
        /// </summary>
        protected override string RootNamespace => throw new NotSupportedException();

        protected override void BeginEdit(string commandParameter)
        {
            throw new NotSupportedException();
        }

        protected override bool CanEdit(string commandParameter)
        {
            return false;
        }
    }
}
