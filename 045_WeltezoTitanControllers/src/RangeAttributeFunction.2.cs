/*
 * Wraps a double-valued menu property as a range attribute function for a slider. Assigning the
 * property, which happens only through the constructor, unsubscribes from any previous property,
 * subscribes to the new one's ValueChanged event and copies its id, name, format, limits and
 * current value. Later property changes flow into RangeValue, which raises a change notification
 * only when the float actually differs. GetCaption formats RangeValue with the property's format
 * string, falling back to invariant-culture text.
 */
using System;
using System.Globalization;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// A range slider class
	/// </summary>
	public class RangeAttributeFunction : AttributeFunction
	{
		#region constructor

		public RangeAttributeFunction( ) {
		}

		public RangeAttributeFunction( MenuProperty<double> propertyInfo ) {
			PropertyInfo = propertyInfo;
		}

		#endregion
		#region Public Members

		/// <summary>
		/// Setting this property information will also automatically set the shortest pathway to the associate Attribute value
		/// </summary>
		public MenuProperty<double> PropertyInfo {
			get { return propertyInfo; }
			private set {
				if( propertyInfo != value ) {
					if( propertyInfo != null ) {
						// Detach the old property so its changes no longer drive this slider.
						propertyInfo.ValueChanged -= propertyInfo_ValueChanged;
					}

					propertyInfo = value;

					if( propertyInfo != null ) {
						propertyInfo.ValueChanged += propertyInfo_ValueChanged;
					}

					Initialise( propertyInfo );
				}
			}
		}

		protected void propertyInfo_ValueChanged( object sender, EventArgs e ) {
			// The double is narrowed to float, so very fine differences can be lost.
			RangeValue = Convert.ToSingle( PropertyInfo.Value );
		}

		/// <summary>
		/// Initialise the slider with the name of the range and all relevant parameters
		/// </summary>
		protected void Initialise( MenuProperty<double> propertyInfo ) {
			AttributeId = propertyInfo.Id;
			Name = propertyInfo.DisplayName;
			DisplayFormat = propertyInfo.FormatString;

			MinValue = Convert.ToSingle( propertyInfo.MinValue );
			MaxValue = Convert.ToSingle( propertyInfo.MaxValue );

			RangeValue = Convert.ToSingle( propertyInfo.Value );
		}

		public override string GetCaption( bool wide ) {
			string result = string.Empty;

			if( !string.IsNullOrEmpty( DisplayFormat ) ) {
				// DisplayFormat is a numeric format specifier: "F2" builds "{0:F2}", so 0.5 shows
				// as "0.50" in a culture that uses a dot.
				result = string.Format( "{0:" + DisplayFormat + "}", RangeValue );
			} else {
				result = RangeValue.ToString( CultureInfo.InvariantCulture );
			}

			if( wide == false ) {
				return result; // To prevent unwanted spaces on small buttons
			}
			return result.Replace( "\n", " " );
		}

		public override bool HasRange {
			get {
				return true;
			}
		}

		public float RangeValue {
			get {
				return rangeValue;
			}
			set {
				// Setting an unchanged value raises nothing, so repeated property updates with the
				// same value cause no redraw notifications.
				if( rangeValue != value ) {
					rangeValue = value;
					RaiseValueChanged( );
				}
			}
		}

		public float MinValue {
			get {
				return minValue;
			}
			set {
				minValue = value;
			}
		}

		public float MaxValue {
			get {
				return maxValue;
			}
			set {
				maxValue = value;
			}
		}

		#endregion

		#region Member Variables

		private MenuProperty<double> propertyInfo;
		private float rangeValue;
		private float minValue;
		/// <summary>
		/// Defaults give a 0 to 1 range until Initialise copies the property's limits.
		/// </summary>
		private float maxValue = 1;

		#endregion
	}
}
