/*
 * Keeps a camera placement (position, orientation, focus point, zoom and a named preset) as
 * editable menu properties and mirrors them into a generic entity's fields and string-keyed
 * property map. Assigning Data pulls every property out of the entity, and each later property
 * change is written back into that same entity by OnPropertyChanged before the base class sees it.
 * UpdatePosition copies only the placement values from another instance and then raises
 * PositionChanged. The drag methods wrap their edits between StartPositionChanged and
 * EndPositionChanged. LoadProperty sets one property from a loosely typed value, and four static
 * getters supply preset placements around the stage.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.Utilities;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// Stores Information about positions of world
    /// </summary>
    public class CaptureCameraPosition : PhysicalLocationInformation, IAcwGenericEntityWrapper, IAcwGenericEntityInfo
	{
		public const string ItemTypeId = "CaptureCameraPosition";

		public override string TypeId => ItemTypeId;

		/// <summary>
		/// Position from 45M in front of the stage looking down at center of it.
		/// </summary>
		public static CaptureCameraPosition Front => new CaptureCameraPosition
		{
			PositionX = 0,
			PositionY = 4.0,
			PositionZ = 45.0,
			OrientationX = 0,
			OrientationY = 0,
			OrientationZ = 0,
			FocusX = 0,
			FocusY = 4.0,
			FocusZ = 4.5,
		};

		/// <summary>
		/// Position from 45M above the stage looking down at center of it.
		/// </summary>
		public static CaptureCameraPosition Top => new CaptureCameraPosition
		{
			PositionX = 0,
			PositionY = 49.0,
			PositionZ = 4.5,
			OrientationX = 0,
			OrientationY = 0,
			OrientationZ = 0,
			FocusX = 0,
			FocusY = 6.0,
			FocusZ = 4.5,
		};

		/// <summary>
		/// Position from 45M in the left side of the stage looking down at center of it.
		/// </summary>
		public static CaptureCameraPosition LeftSide => new CaptureCameraPosition
		{
			PositionX = -45.0,
			PositionY = 6.0,
			PositionZ = 10.0,
			OrientationX = 0,
			OrientationY = 0,
			OrientationZ = 0,
			FocusX = 0,
			FocusY = 6.0,
			FocusZ = 4.5
		};

		/// <summary>
		/// Position from 45M in the right side of the stage looking down at center of it.
		/// </summary>
		public static CaptureCameraPosition RightSide => new CaptureCameraPosition
		{
			PositionX = 45.0,
			PositionY = 6.0,
			PositionZ = 10.0,
			OrientationX = 0,
			OrientationY = 0,
			OrientationZ = 0,
			FocusX = 0,
			FocusY = 6.0,
			FocusZ = 4.5
		};

		/// <summary>
		/// Euclidean distance between the camera position and its focus point, found by subtracting
		/// the two vectors and taking the length; for Front, (0, 4, 45) minus (0, 4, 4.5) gives (0,
		/// 0, 40.5), so 40.5, and for LeftSide, (-45, 0, 5.5) gives about 45.33.
		/// </summary>
		public double DistanceFromPositionAndFocus()
		{
			// Vector subtraction (difference between both vectors).
			var x = PositionX - FocusX;
			var y = PositionY - FocusY;
			var z = PositionZ - FocusZ;

			return Math.Sqrt(x * x + y * y + z * z);
		}
		
		/// <summary>
		/// These ids are also the keys under which the values are stored in the entity's Properties
		/// map, and LoadProperty switches on them; the bounds -100 to 100 and DisplayIndex 6 to 8
		/// place the focus fields after the position group's earlier fields.
		/// </summary>
		public const string FocusXPropertyId = "FocusX";
		[MenuProperty(FocusXPropertyId)]
        protected readonly MenuProperty<double> focusXProperty = new CoercedDoubleProperty(0) {MinValue = -100, MaxValue = 100, DisplayName = "Focus X", DisplayGroup = "Position", DisplayIndex = 6, FormatString = "0.00 m"};

		public MenuProperty<double> FocusXProperty => focusXProperty;
		public double FocusX { get { return focusXProperty.Value; } set { focusXProperty.Value = value; } }

		public const string FocusYPropertyId = "FocusY";
		[MenuProperty(FocusYPropertyId)]
		protected readonly MenuProperty<double> focusYProperty = new CoercedDoubleProperty(0) { MinValue = -100, MaxValue = 100, DisplayName = "Focus Y", DisplayGroup = "Position", DisplayIndex = 7, FormatString = "0.00 m" };

		public MenuProperty<double> FocusYProperty => focusYProperty;
		public double FocusY { get { return focusYProperty.Value; } set { focusYProperty.Value = value; } }

		public const string FocusZPropertyId = "FocusZ";
		[MenuProperty(FocusZPropertyId)]
		protected readonly MenuProperty<double> focusZProperty = new CoercedDoubleProperty(0) { MinValue = -100, MaxValue = 100, DisplayName = "Focus Z", DisplayGroup = "Position", DisplayIndex = 8, FormatString = "0.00 m" };

		public MenuProperty<double> FocusZProperty => focusZProperty;
		public double FocusZ { get { return focusZProperty.Value; } set { focusZProperty.Value = value; } }

		/// <summary>
		/// Zoom starts at 15.5 with a floor of 0; DragPosition changes it through its dz argument
		/// instead of changing PositionZ.
		/// </summary>
		public const string ZoomPropertyId = "Zoom";
		[MenuProperty(ZoomPropertyId)]
		protected readonly MenuProperty<double> zoomProperty = new CoercedDoubleProperty(15.5) { MinValue = 0.0, MaxValue = 100, DisplayName = ZoomPropertyId, DisplayGroup = "Position", DisplayIndex = 9, FormatString = "0.00 m" };

		public MenuProperty<double> ZoomProperty => zoomProperty;
		public double Zoom { get { return zoomProperty.Value; } set { zoomProperty.Value = value; } }

		/// <summary>
		/// The preset is not a double, so it has its own case in OnPropertyChanged,
		/// UpdateLocalPropertiesFromEntity and LoadProperty; without those cases the double-only
		/// default branches would throw for it.
		/// </summary>
		public const string PresetPropertyId = "Preset";
		[MenuProperty(PresetPropertyId)]
		protected readonly MenuProperty<CaptureCameraPresetPosition> presetProperty = new MenuProperty<CaptureCameraPresetPosition>(CaptureCameraPresetPosition.None);

		public CaptureCameraPresetPosition Preset { get { return presetProperty.Value; } set { presetProperty.Value = value; } }

		public override string ToString()
        {
		    // Only the three position properties appear; focus, orientation and zoom are left out.
		    return $"({PositionXProperty.ToString()}, {PositionYProperty.ToString()}, {PositionZProperty.ToString()})";
		}

	    /// <summary>
	    /// Entity fields Id, Legend, IconId, Halo and UserNumber are set from the typed new value,
	    /// the preset is stored as its text, and every other property is stored as an
	    /// invariant-culture string, so 4.5 is saved as "4.5" on any locale and reads back with the
	    /// invariant parse in UpdateLocalPropertiesFromEntity.
	    /// </summary>
	    protected override void OnPropertyChanged(object sender, Weltezo.Menus.ActionParameterChangedEventArgs e)
        {
		    switch (e.PropertyId)
		    {
		        case "Id":
		            data.Id = (int)e.NewValue;
		            break;
		        case "Legend":
		            data.Legend = (string)e.NewValue;
		            break;
		        case "IconId":
		            data.IconId = (int)e.NewValue;
		            break;
		        case "Halo":
		            data.Halo = (AcwColour)e.NewValue;
		            break;
                case "UserNumber":
                    data.UserNumber = (AcwUserNumber)e.NewValue;
                    break;
                // Never stored in the entity, matching the loader.
                case "CaptureReference":
                    break;
                case PresetPropertyId:
                    data.Properties[e.PropertyId] = e.NewValue.ToString();
                    break;
		        default:
		            // Any new property whose value is not a double must get its own case here and
		            // in UpdateLocalPropertiesFromEntity, or this throws.
		            if (e.NewValue.GetType() != typeof(double))
		            {
		                throw new ObvolinPropertyException("You have added a property that is not double, developer update this code.");
		            }
		            data.Properties[e.PropertyId] = ((double)e.NewValue).ToString(System.Globalization.CultureInfo.InvariantCulture);
		            break;
		    }

		    base.OnPropertyChanged(sender, e);
		}

		/// <summary>
		/// Raised only by UpdatePosition, after all copied values are in place.
		/// </summary>
		public event EventHandler PositionChanged;
		private void RaisePositionChanged()
		{
            PositionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// StartPositionChanged is raised before and EndPositionChanged after the property edits in
		/// DragPosition and DragAngle.
		/// </summary>
		public event EventHandler StartPositionChanged;
		private void RaiseStartPositionChanged()
		{
            StartPositionChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler EndPositionChanged;
		private void RaiseEndPositionChanged()
		{
            EndPositionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Passing true skips Id, Legend, IconId, Halo, UserNumber and Preset, so this instance
		/// keeps its own identity and preset while taking the source's position, orientation, focus
		/// and zoom.
		/// </summary>
		public void UpdatePosition(CaptureCameraPosition sourceLocation)
		{
			UpdateLocalPropertiesFromEntity(sourceLocation.Data, true);
			RaisePositionChanged();
		}

		/// <summary>
		/// Offsets are added to the current values; with Zoom at 15.5, a dz of 2 gives 17.5.
		/// </summary>
		public void DragPosition(double dx, double dy, double dz)
		{
			RaiseStartPositionChanged();
			PositionX += dx;
			PositionY += dy;
            Zoom += dz;
			RaiseEndPositionChanged();
		}

		/// <summary>
		/// Only the X and Y orientation change; OrientationZ is left as it is.
		/// </summary>
		public void DragAngle(double dx, double dy)
		{
			RaiseStartPositionChanged();
			OrientationX += dx;
			OrientationY += dy;
			RaiseEndPositionChanged();
		}

		/// <summary>
		/// Assigning through the Data setter loads every property from the entity at once.
		/// </summary>
		public CaptureCameraPosition(AcwGenericEntity entity)
		{
			this.Data = entity;
		}

		/// <summary>
		/// A fresh entity has no stored values, so each double property takes its declared default,
		/// such as Zoom 15.5 and Focus 0.
		/// </summary>
		public CaptureCameraPosition()
		{
			var entity = new AcwGenericEntity();
			this.Data = entity;
		}

        #region Data Implementation

        /// <summary>
        /// The live entity that OnPropertyChanged writes into and that CreateAcwEntityDescription
        /// returns.
        /// </summary>
        AcwGenericEntity data = null;

		public AcwGenericEntity Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
				UpdateLocalPropertiesFromEntity(value, false);
			}
		}

		/// <summary>
		/// Walks every menu property, including those declared by the base class, and sets it from
		/// the entity; with onlyPositions true the identity fields and the preset are left
		/// unchanged.
		/// </summary>
		private void UpdateLocalPropertiesFromEntity(AcwGenericEntity data, bool onlyPositions)
        {

            object value = null;
            double doubleValue = 0;
            // Stays None when the key is missing or null, so an absent preset is loaded as None.
            var preset = CaptureCameraPresetPosition.None;
            foreach (ActionParameter ap in GetProperties())
            {
                switch (ap.Id)
                {
                    case "Id":
                        if (onlyPositions) break;
                        ap.SetValue(data.Id);
                        break;
                    case "Legend":
                        if (onlyPositions) break;
                        ap.SetValue(data.Legend);
                        break;
                    case "IconId":
                        if (onlyPositions) break;
                        ap.SetValue(data.IconId);
                        break;
                    case "Halo":
                        if (onlyPositions) break;
                        ap.SetValue(data.Halo);
                        break;
                    case "UserNumber":
                        if (onlyPositions) break;
                        ap.SetValue(data.UserNumber);
                        break;
                    case PresetPropertyId:
                        if (onlyPositions) break;
                        value = null;
                        if (data.Properties.TryGetValue(ap.Id, out value) && value != null)
                        {
                            CaptureCameraPresetPosition.TryParse(value.ToString(), out preset);
                        }
                        ap.SetValue(preset);
                        break;
                    case "CaptureReference":
                        break;
                    default:
                        // Every property reaching this branch must have a double default, since
                        // the default stands in when the entity has no value.
                        if (!(ap.DefaultValue is double))
                        {
                            throw new ObvolinPropertyException("You have added a property that is not double, developer update this code.");
                        }

                        value = null;
                        doubleValue = (double)ap.DefaultValue;
                        // A stored double is used as is and anything else is parsed with the
                        // invariant culture; a text that fails to parse gives 0, not the default,
                        // because TryParse writes 0 on failure.
                        if (data.Properties.TryGetValue(ap.Id, out value) && value != null)
                        {
                            if (value.GetType() == typeof(double))
                                doubleValue = (double)value;
                            else
                                double.TryParse(value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doubleValue);
                        }

                        ap.SetValue(doubleValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets one property by id: the preset is parsed from text, and every other value is used
        /// as a double or parsed with the invariant culture, so "12.5" becomes 12.5 and an
        /// unparsable text becomes 0.
        /// </summary>
        public void LoadProperty(string propertyId, object value)
        {
            if (propertyId == PresetPropertyId)
            {
                var preset = CaptureCameraPresetPosition.None;
                CaptureCameraPresetPosition.TryParse(value.ToString(), out preset);
                presetProperty.SetValue(preset);
                return;
            }

            double doubleValue = 0;
            if (value.GetType() == typeof(double))
                doubleValue = (double)value;
            else
                double.TryParse(value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doubleValue);
      
            // Only the ten numeric placement ids are accepted; any other id, including Id or
            // Legend, throws InvalidOperationException.
            switch (propertyId)
            {
                case "PositionX":
                    positionXProperty.SetValue(doubleValue);
                    break;
                case "PositionY":
                    positionYProperty.SetValue(doubleValue);
                    break;
                case "PositionZ":
                    positionZProperty.SetValue(doubleValue);
                    break;
                case "OrientationX":
                    orientationXProperty.SetValue(doubleValue);
                    break;
                case "OrientationY":
                    orientationYProperty.SetValue(doubleValue);
                    break;
                case "OrientationZ":
                    orientationZProperty.SetValue(doubleValue);
                    break;
                case FocusXPropertyId:
                    focusXProperty.SetValue(doubleValue);
                    break;
                case FocusYPropertyId:
                    focusYProperty.SetValue(doubleValue);
                    break;
                case FocusZPropertyId:
                    focusZProperty.SetValue(doubleValue);
                    break;
                case ZoomPropertyId:
                    zoomProperty.SetValue(doubleValue);
                    break;
                default:
                    throw new InvalidOperationException("This Property does not exists in this object, did you forget to add it?");
            }
        }

		/// <summary>
		/// Returns the same entity instance held by Data, so edits to it are not read back into the
		/// properties until Data is assigned again.
		/// </summary>
		public AcwGenericEntity CreateAcwEntityDescription()
		{
		    return Data;
        }

        /// <summary>
        /// Returns false if key does not exist in properties.
        /// </summary>
		public bool TryGetProperty(string key, out object value)
        {
            // Reads the raw stored value; values written by OnPropertyChanged are strings, not
            // doubles.
            return Data.Properties.TryGetValue(key, out value);
        }
        
        /// <summary>
        /// Forwards to the Id declared on the base class.
        /// </summary>
        public int TitanId
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }
        #endregion
    }
}
