/*
 * Wraps a key frame so that changes to it show up as this state's Updated notification. The
 * KeyFrameInfo setter moves the ElementChanged and PropertyChanged subscriptions from the old key
 * frame to the new one, and both handlers just call OnUpdated. Dispose clears the property, which
 * detaches both handlers so the key frame no longer references this state through its events.
 */
using System;

using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State information for a key frame.
    /// </summary>
    public class KeyFrameStateInfo : StateInfo, IDisposable
    {
        private KeyFrameInfo keyFrameInfo;
        /// <summary>
        /// Gets/sets the keyFrame information.
        /// </summary>
        /// <value>The keyframe.</value>
        public KeyFrameInfo KeyFrameInfo
        {
            get { return keyFrameInfo; }
            set
            {
                // Assigning the same instance does nothing, so handlers are never attached twice
                // to one key frame.
                if ( value != keyFrameInfo )
                {
                    if ( keyFrameInfo != null )
                    {
                        // Removal works with fresh delegate instances because delegates compare
                        // equal by target and method.
                        keyFrameInfo.ElementChanged -= new EventHandler( keyFrameInfo_ElementChanged );
                        keyFrameInfo.PropertyChanged -= new EventHandler<Weltezo.Menus.ActionParameterChangedEventArgs>(keyFrameInfo_PropertyChanged);
                    }
                    keyFrameInfo = value;
                    if ( keyFrameInfo != null )
                    {
                        keyFrameInfo.ElementChanged += new EventHandler( keyFrameInfo_ElementChanged );
                        keyFrameInfo.PropertyChanged += new EventHandler<Weltezo.Menus.ActionParameterChangedEventArgs>(keyFrameInfo_PropertyChanged);
                    }
                }
            }
        }

        public int ShapeId { get; set; }

        /// <summary>
        /// Gets the icon identifier to use.
        /// </summary>
        /// <value>The icon identifier.</value>
        public override int Icon
        {
            get
            {
                // With no key frame the icon falls back to 0.
                if ( this.KeyFrameInfo == null )
                {
                    return 0;
                }

                return this.KeyFrameInfo.IconId;
            }
        }


        void keyFrameInfo_ElementChanged( object sender, EventArgs e )
        {
            this.OnUpdated();
        }
        void keyFrameInfo_PropertyChanged(object sender, Weltezo.Menus.ActionParameterChangedEventArgs e)
        {
            this.OnUpdated();
        }

        #region IDisposable Members

        public void Dispose( )
        {
            this.KeyFrameInfo = null;
        }

        #endregion
    }
}
