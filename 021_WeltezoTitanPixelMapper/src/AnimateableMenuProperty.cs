using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.PixelMapper
{
    /// <summary>
    /// An menu property value that can be animated.
    /// </summary>
    /// <typeparam name="TValue">The type of the value</typeparam>
    public class AnimateableMenuProperty<TValue> : MenuProperty<TValue>
    {
        /// <summary>
        /// Initalize an animatable value with a pre-assigned base value.
        /// </summary>
        /// <param name="value">Initial base value of property</param>
        public AnimateableMenuProperty(TValue value)
            : base(value)
        {
            this.Transforms = new List<GetValueHandler>();
        }

        /// <summary>
        /// Animate the value via <see cref="Transforms"/>
        /// </summary>
        public new TValue Value
        {
            get
            {
                // Transforms run in list order, each receiving the output of the previous one, so
                // reordering the list changes the result. With an empty list the base value is
                // returned unchanged.
                var v = base.Value;
                foreach (GetValueHandler g in this.Transforms)
                {
                    v = g(this, v);
                }
                return v;
            }
            // Setting writes the base value only; the transforms still apply on the next read.
            set { base.Value = value; }
        }

        /// <summary>
        /// The base value without animation.
        /// </summary>
        public TValue BaseValue
        {
            get { return base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// A transform handler that manipulates the value for <see cref="Value"/>
        /// </summary>
        /// <param name="source">The animated source object</param>
        /// <param name="value">The current value of the sniable.</param>
        /// <returns>A new transformed value.</returns>
        public delegate TValue GetValueHandler(AnimateableMenuProperty<TValue> source, TValue value);

        /// <summary>
        /// List of animation transforms to apply to <see cref="Value"/>
        /// </summary>
        public List<GetValueHandler> Transforms { get; protected set; }

        /// <summary>
        /// Invalidates the <see cref="Value"/>, apply the current value notification.
        /// </summary>
        public void Invalidate()
        {
            // The old value passed is always the default of TValue, so listeners that compare old
            // and new values will treat every invalidation as a change.
            OnValueChanged(default(TValue), MenuPropertyAuthorCredentials.System);
        }

        /// <summary>
        /// Reset <see cref="Value"/> and all animation <see cref="Transforms"/>.
        /// </summary>
        /// <param name="author">Authoring World</param>
        public override void Reset(MenuPropertyAuthorCredentials author)
        {
            // Transforms are cleared before the base reset so that any change notification raised
            // by the reset already reports the untransformed value.
            this.Transforms.Clear();
            base.Reset(author);
        }
    }
}
