using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Shape state information.
    /// </summary>
    public class ShapeStateInfo : StateInfo
    {
        /// <summary>
        /// Gets or sets the associated shape.
        /// </summary>
        public AcwShapeEffectInformation ShapeInfo { get; set; }

        /// <summary>
        /// The effect editor shape information.
        /// </summary>
        private ShapeInfoBase effectEditorShapeInformation;

        /// <summary>
        /// Gets or sets the effect editor shape information.
        /// </summary>
        public ShapeInfoBase EffectEditorShapeInformation
        {
            get
            {
                return effectEditorShapeInformation;
            }

            set
            {
                // Assigning the same instance does nothing, so the handler is never attached
                // twice.
                if( effectEditorShapeInformation != value )
                {
                    if( effectEditorShapeInformation != null )
                    {
                        // The old shape is unhooked so it stops raising PropertyBehaviourChanged
                        // through this object and no longer holds a reference to it.
                        effectEditorShapeInformation.PropertyBehaviourChanged -= effectEditorShapeInformation_PropertyBehaviourChanged;
                    }

                    effectEditorShapeInformation = value;

                    if( effectEditorShapeInformation != null )
                    {
                        // Changes in the editor shape are forwarded as this object's
                        // PropertyBehaviourChanged.
                        effectEditorShapeInformation.PropertyBehaviourChanged += effectEditorShapeInformation_PropertyBehaviourChanged;
                    }
                }
            }
        }

        /// <summary>
        /// internal communication of property behaviour changing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Empty Arguments.</param>
        private void effectEditorShapeInformation_PropertyBehaviourChanged( object sender, EventArgs e )
        {
            // Propagate the change as an event.
            RaisePropertyBehaviourChanged();
        }

        /// <summary>
        /// Event that propagates a property behaviour changed event.
        /// </summary>
        public event EventHandler PropertyBehaviourChanged;

        /// <summary>
        /// Handler that raises the property behaviour changed event.
        /// </summary>
        public void RaisePropertyBehaviourChanged()
        {
            if( PropertyBehaviourChanged != null )
            {
                PropertyBehaviourChanged( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Gets the Id of the object.
        /// </summary>
        /// <returns>Id, zero if not found.</returns>
        public int Id
        {
            get
            {
                // ShapeInfo takes precedence over the editor shape when both are set; the result
                // is 0 when neither is set.
                if( ShapeInfo != null )
                {
                    return ShapeInfo.ShapeInformation.Id;
                }

                if( EffectEditorShapeInformation != null )
                {
                    return EffectEditorShapeInformation.Id;
                }

                return 0;
            }
        }
    }
}
