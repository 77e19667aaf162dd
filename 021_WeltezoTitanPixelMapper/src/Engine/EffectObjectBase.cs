/*
 * Generic base for effect objects that follow an info source. It subscribes to the source's
 * property and element events and to the master source's property events, and routes them into
 * overridable hooks. Replacing Source, or an element change on it, calls OnSourceChanged, which by
 * default calls OnSourcePropertyChanged with null. Property changes not made by an animation pass
 * their event args on. Children render recursively each frame, and Dispose and Reset tear down the
 * timer, sources and children.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.PixelMapper.Engine
{
    public class EffectObjectBase<TChild,TInfo> : PropertyObject, IReuseable
        where TChild : EffectObjectBase<TChild, TInfo>
        where TInfo : Info.EffectInfoBase
    {
        private EffectTimer clock;
        private TInfo source;
        private TInfo masterSource;
        private bool useMasterSource;

        public EffectObjectBase()
        {
            this.Children = new NotifyList<TChild>();
        }

        public NotifyList<TChild> Children { get; protected set; }

        /// <summary>
        /// Each object gets its own EffectTimer built from the given master instead of sharing it,
        /// and the previous timer is disposed first; null only disposes and clears.
        /// </summary>
        public virtual void BindTimer(EffectTimer masterClock)
        {

            if (Clock != null)
            {
                this.clock.Dispose();
            }

            if (masterClock != null)
            {

                this.Clock = new EffectTimer(masterClock);
                this.Clock.Owner = this;
            }
            else
            {
                this.Clock = null;
            }
        }

        public EffectTimer Clock
        {
            get { return this.clock; }
            protected set
            {
                if (this.clock != value)
                {
                    this.clock = value;
                }
            }
        }

        public TInfo Source
        {
            get { return this.source; }
            set
            {
                // Unhooks the old source before hooking the new one, so a replaced source stops
                // driving this object; assigning the same instance does nothing.
                if (this.source != value)
                {
                    if (this.source != null)
                    {
                        source.PropertyChanged -= source_PropertyChanged;
                        source.ElementChanged -= source_ElementChanged;
                    }

                    this.source = value;

                    if (this.source != null)
                    {
                        source.PropertyChanged += source_PropertyChanged;
                        source.ElementChanged += source_ElementChanged;
                    }

                    OnSourceReplaced();
                }
            }
        }

        /// <summary>
        /// Only property changes of the master are followed, not element changes, and swapping it
        /// calls OnSourcePropertyChanged with null.
        /// </summary>
        public TInfo MasterSource
        {
            get
            {
                return this.masterSource;
            }
            set
            {
                if (this.masterSource != value)
                {
                    if (this.masterSource != null)
                    {
                        masterSource.PropertyChanged -= source_PropertyChanged;
                    }

                    this.masterSource = value;

                    if (this.masterSource != null)
                    {
                        masterSource.PropertyChanged += source_PropertyChanged;
                    }

                    OnSourcePropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// Storing this raises no hook; it takes effect when a subclass next reads it, such as in
        /// OnSourcePropertyChanged.
        /// </summary>
        public bool UseMasterSource
        {
            get
            {
                return useMasterSource;
            }
            set
            {
                if (useMasterSource != value)
                {
                    useMasterSource = value;
                }
            }
        }

        protected virtual void OnSourceReplaced()
        {
            OnSourceChanged();
        }

        private void source_ElementChanged(object sender, EventArgs e)
        {
            OnSourceChanged();
        }

        protected virtual void OnSourceChanged()
        {
            OnSourcePropertyChanged(null);
        }

        /// <summary>
        /// Changes authored by animation are skipped, so animated values do not re-enter the source
        /// handling.
        /// </summary>
        private void source_PropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            if (e.Author.AuthorType != MenuPropertyAuthorTypes.Animation)
            {
                OnSourcePropertyChanged(e);
            }
        }

        /// <summary>
        /// e is null when reached from a source replacement, an element change or a master swap.
        /// </summary>
        protected virtual void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            // No base implementation
        }

        /// <summary>
        /// Per Frame Update
        /// </summary>
        public virtual void RenderFrame()
        {
            foreach (TChild child in this.Children)
            {
                child.RenderFrame();
            }
        }

        /// <summary>
        /// Clearing Source runs OnSourceChanged once more with no source, letting subclasses
        /// release what they built for it before the children are disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.BindTimer(null);
            this.Source = null;
            this.MasterSource = null;

            foreach (TChild child in this.Children)
            {
                child.Dispose();
            }
            this.Children.Clear();
        }

        /// <summary>
        /// Same teardown as Dispose without disposing this object itself, then every property is
        /// reset so the object can be reused.
        /// </summary>
        public virtual void Reset()
        {
            this.BindTimer(null);
            this.Source = null;
            this.MasterSource = null;

            foreach (TChild child in this.Children)
            {
                child.Dispose();
            }
            this.Children.Clear();

            // Reset all properties to their initial state.
            // Using a separate iterate loop to using ForEach here, because
            // Iterators will ignore the collection modifications caused
            // by the reset (if any). With ForEach, it would throw an
            // invalid operation exception on DataEditorBase to say the collection
            // has changed during iteration.
            foreach (ActionParameter property in GetProperties())
            {
                property.Reset();
            }

        }
    }
}
