using System;

using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    /// <summary>
    /// An observable version of the link value pass through class, wraps the link value entity.
    /// </summary>
    public class ObservableLinkValue : LinkValue, IChangeNotify
    {        
        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkValue"/> class.
        /// </summary>
        public ObservableLinkValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkValue"/> class.
        /// </summary>
        /// <param name="valueType">Type of the <see cref="AcwLinkOffsetType" /> value.</param>
        /// <param name="offset">The offset value to configure the instance time.</param>
        public ObservableLinkValue(AcwLinkOffsetType valueType, float offset)
            : base(valueType, offset)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkValue"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public ObservableLinkValue(LinkValue source)
            : base(source.ValueType, source.Offset)
        {
            // The base constructor takes only the type and offset, so Disabled is copied
            // separately.
            Disabled = source.Disabled;
        }

        #region IValueChange notify implementation

        /// <summary>
        /// Occurs when [value changed].
        /// </summary>
        event EventHandler IChangeNotify.ValueChanged
        {
            // The explicit interface event forwards to the inherited ValueChanged, so subscribers
            // of either one get the same notifications.
            add { ValueChanged += value; }
            remove { ValueChanged -= value; }
        }

        #endregion        
    }
}
