using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.Engine
{
    /// <summary>
    /// A live element of an effect: its position, opacity, rotation and zoom, taken from its info
    /// (or from the master's when UseMasterSource is set) by property id, and changed by the
    /// animations bound to it through the properties' transforms.
    /// </summary>
    public class EffectElement : EffectObjectBase<EffectElement, ElementInfo>
    {
        private readonly List<EffectAnimation> animations = new List<EffectAnimation>();

        [MenuProperty("X")]
        protected readonly AnimateableMenuProperty<double> x = new AnimateableMenuProperty<double>(0);
        public AnimateableMenuProperty<double> XProperty { get { return x; } }
        public double X
        {
            get { return x.Value; }
            set { x.Value = value; }
        }

        [MenuProperty("Y")]
        protected readonly AnimateableMenuProperty<double> y = new AnimateableMenuProperty<double>(0);
        public AnimateableMenuProperty<double> YProperty { get { return y; } }
        public double Y
        {
            get { return y.Value; }
            set { y.Value = value; }
        }

        [MenuProperty("Alpha")]
        protected readonly AnimateableMenuProperty<double> alpha = new AnimateableMenuProperty<double>(1);
        public AnimateableMenuProperty<double> AlphaProperty { get { return alpha; } }
        public double Alpha
        {
            get { return alpha.Value; }
            set { alpha.Value = value; }
        }

        [MenuProperty("Rotation")]
        protected readonly AnimateableMenuProperty<double> rotation = new AnimateableMenuProperty<double>(0);
        public AnimateableMenuProperty<double> RotationProperty { get { return rotation; } }
        public double Rotation
        {
            get { return rotation.Value; }
            set { rotation.Value = value; }
        }

        [MenuProperty("Zoom")]
        protected readonly AnimateableMenuProperty<double> zoom = new AnimateableMenuProperty<double>(1);
        public AnimateableMenuProperty<double> ZoomProperty { get { return zoom; } }
        public double Zoom
        {
            get { return zoom.Value; }
            set { zoom.Value = value; }
        }

        /// <summary>
        /// The animations and visual effects bound to this element.
        /// </summary>
        internal IEnumerable<IReuseable> Animations
        {
            get { return animations; }
        }

        internal void AddAnimation(EffectAnimation animation)
        {
            animations.Add(animation);
            if (animation is EffectVisualEffect)
            {
                OnVisualEffectsChanged();
            }
        }

        public event EventHandler VisualEffectsChanged;

        internal void OnVisualEffectsChanged()
        {
            VisualEffectsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool VisualEffectsEmpty
        {
            get { return !GetVisualEffects().Any(); }
        }

        public IEnumerable<VisualEffectInfo> GetVisualEffects()
        {
            return animations.OfType<EffectVisualEffect>().Select(v => v.Source as VisualEffectInfo).Where(v => v != null).ToList();
        }

        /// <summary>
        /// Takes each property that the info (or the master) holds under the same id: all of them
        /// when e is null, else the one that changed.
        /// </summary>
        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnSourcePropertyChanged(e);

            ElementInfo from = UseMasterSource && MasterSource != null ? MasterSource : Source;
            if (from != null)
            {
                foreach (ActionParameter property in GetProperties())
                {
                    ActionParameter sourceProperty;
                    if ((e == null || e.PropertyId == property.Id) && from.TryGetProperty(property.Id, out sourceProperty))
                    {
                        property.SetValue(sourceProperty.Value, MenuPropertyAuthorCredentials.System);
                    }
                }
            }
        }

        /// <summary>
        /// Also resets and drops the bound animations, which the factory has pooled.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            foreach (EffectAnimation animation in animations)
            {
                animation.Reset();
            }
            animations.Clear();
        }
    }
}
