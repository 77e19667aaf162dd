/*
 * Serves as the base for objects placed in the capture visualiser, joining their own effect
 * properties with those of an attached PhysicalInfo. Lookups and writes try the base property set
 * first and fall back to Info. Edits not made by the System author are mirrored both ways: Id,
 * Legend, IconId, Halo and UserNumber changes here are copied into Info under the System author,
 * and Id, position or orientation changes on Info update this object or raise MoveInCapture.
 * Subclasses supply selection, movement and writing the physical id into the capture.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using Weltezo.Acw;

using Weltezo.Acw.Titan;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info;

using Weltezo.Menus;
using Weltezo.Menus.Triggers;

using static Capture.Component;
using System.Linq;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public abstract class CaptureStageObject : EffectInfoBase
    {

        public static readonly Guid PhysicalIdCapturePropertyId = new Guid("{884d3918-45da-402d-a8b7-1e3f041bc682}");
        public static readonly uint PhysicalIdCapturePropertyIdSize = 4;

        protected CaptureProject project;
        private bool selected;
        private PhysicalInfo info;


        /// <summary>
        /// Raised through RaiseMoveInCapture, for instance when Info reports a non-System change to
        /// a position or orientation property.
        /// </summary>
        public event EventHandler MoveInCapture;

        public CaptureStageObject(CaptureProject project)
        {
            this.project = project;
        }


        #region Common Capture Methodes
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // Select runs only on a real change, so setting true twice calls it once.
                if (selected != value)
                {
                    selected = value;
                    Select();
                }
            }
        }

        protected abstract void Select();
        public abstract void Move(CCTransformation transform);

        protected override void OnPropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            // System-authored changes are skipped, and the copies below are written as System, so
            // they never bounce back through either handler in a loop.
            if (e.Author != MenuPropertyAuthorCredentials.System)
            {
                switch (e.PropertyId)
                {
                    case "Id":
                        // These are unboxing casts, so NewValue must hold exactly the named type
                        // or an InvalidCastException is thrown. An Id change also rewrites the
                        // physical id in the capture.
                        this.Info.IdProperty.SetValue((int)e.NewValue, MenuPropertyAuthorCredentials.System);
                        SetPhysicalIdInCapture();
                        break;
                    case "Legend":
                        this.Info.LegendProperty.SetValue((string)e.NewValue, MenuPropertyAuthorCredentials.System);
                        break;
                    case "IconId":
                        this.Info.IconProperty.SetValue((int)e.NewValue, MenuPropertyAuthorCredentials.System);
                        break;

                    case "Halo":
                        this.Info.HaloProperty.SetValue((AcwColour)e.NewValue, MenuPropertyAuthorCredentials.System);
                        break;

                    case "UserNumber":
                        this.Info.UserNumberProperty.SetValue((AcwUserNumber)e.NewValue, MenuPropertyAuthorCredentials.System);
                        break;
                }
            }
        }

        public virtual PhysicalInfo Info
        {
            get
            {
                return info;
            }
            set
            {
                // Swapping Info moves the PropertyChanged subscription, so only the current Info
                // drives this object.
                if (info != value)
                {
                    if (info != null)
                    {
                        info.PropertyChanged -= Info_PropertyChanged;
                    }
                    info = value;
                    if (info != null)
                    {
                        info.PropertyChanged += Info_PropertyChanged;
                        // Id is copied from the new Info only when it differs, and the capture is
                        // then updated. Setting null leaves Id as it was.
                        if (this.Id != value.Id)
                        {
                            Id = value.Id;
                            SetPhysicalIdInCapture();
                        }
                    }
                }
            }
        }

        protected abstract void SetPhysicalIdInCapture();

        /// <summary>
        /// Mirrors changes made on Info. Id goes to this object and to the capture, any of the six
        /// position or orientation ids raises MoveInCapture, and other ids are ignored.
        /// </summary>
        public virtual void Info_PropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            if (e.Author != MenuPropertyAuthorCredentials.System)
            {
                switch (e.PropertyId)
                {
                    case "Id":
                        this.Id = (int)e.NewValue;
                        SetPhysicalIdInCapture();
                        break;
                    case "PositionX":
                    case "PositionY":
                    case "PositionZ":
                    case "OrientationX":
                    case "OrientationY":
                    case "OrientationZ":
                        RaiseMoveInCapture();
                        break;


                    default:
                        break;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Both sets are listed, but an id present in both resolves to the base property for
        /// lookups and writes.
        /// </summary>
        public override IEnumerable<ActionParameter> GetProperties()
        {
            return base.Properties.GetProperties().Concat(this.Info.GetProperties());
        }

        /// <summary>
        /// Returns null both for an unknown id and for a property whose value is null.
        /// </summary>
        public override object GetPropertyValue(string id)
        {
            if (TryGetProperty(id, out ActionParameter property))
            {
                return property.Value;
            }

            return null;
        }

        public override bool TryGetProperty(string id, out ActionParameter property)
        {
            if (!base.Properties.TryGetProperty(id, out property))
            {
                return this.Info.TryGetProperty(id, out property);
            }

            return true;
        }

        public override void SetPropertyValue<T>(string id, T value)
        {
            // Writes under the Empty author and throws ObvolinPropertyException when neither
            // property set accepts the write.
            if (!TrySetProperty(id, value, MenuPropertyAuthorCredentials.Empty))
            {
                throw new ObvolinPropertyException(String.Format("Can't set property - A property with the id ({0}) does not exist! Did you forget to register the property?", id));
            }
        }

        public override void SetPropertyValue<T>(string id, T value, MenuPropertyAuthorCredentials author)
        {
            if (!TrySetProperty(id, value, author))
            {
                throw new ObvolinPropertyException(String.Format("Can't set property - A property with the id ({0}) does not exist! Did you forget to register the property?", id));
            }
        }

        /// <summary>
        /// Info is tried only when the base set refuses, so false means neither set accepted the id
        /// or value.
        /// </summary>
        public override bool TrySetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            if (!base.Properties.TrySetProperty(id, value, author))
            {
                return this.Info.TrySetProperty(id, value, author);
            }

            return true;
        }

        #endregion

        public void RaiseMoveInCapture()
        {
            MoveInCapture?.Invoke(this, EventArgs.Empty);
        }

        public override void Dispose()
        {
            // Clearing Info through its setter unhooks the PropertyChanged handler before base
            // disposal.
            this.Info = null;
            base.Dispose();
        }
    }
}
