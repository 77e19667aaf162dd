/*
 * Presents the three normalised red, green and blue menu properties of an effect element as one
 * WPF `Color` that the editor can bind to and edit. `InitialiseProperties` and the value-changed
 * handler scale each 0–1 parameter to a byte to build an opaque colour. A user edit flows back
 * through the `Colour` setter to every selected `ElementColourPropertyContainer`. Each container
 * stores the normalised channels and reports them through `WriteBackAction` keyed by the three
 * ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Touch.Helper;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	public class ElementColourPropertyViewModel : ElementPropertyViewModel
	{
		/// <summary>
		/// These ids key the dictionary passed to `WriteBackAction` and are reported as the bound
		/// property ids.
		/// </summary>
		public const string RedId = "Red";
		public const string GreenId = "Green";
		public const string BlueId = "Blue";

		private static readonly string[] PropertyIdSet = new[] {RedId, GreenId, BlueId};

		private Color colour;

		public ElementColourPropertyViewModel(ElementColourPropertyContainer colourProperties)
			: base(Enumerable.Repeat(colourProperties, 1))
		{
			Name = "Colour";
		}

		public ElementColourPropertyContainer ContextProperty
		{
			get { return ContextElement as ElementColourPropertyContainer; }
		}

		/// <summary>
		/// Each channel value must lie in 0–1: 0.5 gives 127.5, which `Convert.ToByte` rounds to
		/// 128. A value above 1 makes it throw `OverflowException`. Alpha is always 255.
		/// </summary>
		protected override void InitialiseProperties()
		{
			colour = Color.FromArgb(
				255,
				System.Convert.ToByte(System.Convert.ToDouble(((ActionParameter)ContextProperty.Red).Value) * 255),
				System.Convert.ToByte(System.Convert.ToDouble(((ActionParameter)ContextProperty.Green).Value) * 255),
				System.Convert.ToByte(System.Convert.ToDouble(((ActionParameter)ContextProperty.Blue).Value) * 255));
		}

		public Color Colour
		{
			get { return colour; }
			set
			{
				// The equality guard stops an unchanged colour from being written back to every
				// selected element again.
				if (colour != value)
				{
					colour = value;
					OnPropertyChanged(() => Colour);
					SetPropertyValues();
				}
			}
		}

		private void SetPropertyValues()
		{
			if (SelectedElements != null)
			{
				// The cast assumes every selected element is a colour container.
				foreach (ElementColourPropertyContainer element in SelectedElements)
				{
					element.WriteBack(Colour);
				}
			}
		}

		/// <summary>
		/// Sets the field directly rather than through `Colour`, so that a change arriving from the
		/// properties is not written back to them again. Observers are still notified.
		/// </summary>
		protected override void OnSelectedPropertiesValueChanged(object sender, System.EventArgs e)
		{
			colour = Color.FromArgb(
				255,
				System.Convert.ToByte(System.Convert.ToDouble(((ActionParameter)ContextProperty.Red).Value) * 255),
				System.Convert.ToByte(System.Convert.ToDouble(((ActionParameter)ContextProperty.Green).Value) * 255),
				System.Convert.ToByte(System.Convert.ToDouble(((ActionParameter)ContextProperty.Blue).Value) * 255));
			OnPropertyChanged(() => Colour);
		}

		public override IEnumerable<string> BoundPropertyIds
		{
			get { return PropertyIdSet; }
		}

		protected override string DisplayGroup
		{
			get
			{
				return "Colour";
			}
		}
	}

	/// <summary>
	/// Keeps red, green and blue in a fixed order, so that indexes 0, 1 and 2 map to the three
	/// channel accessors.
	/// </summary>
	public class ElementColourPropertyContainer : ElementMultiPropertyContainer
	{
		public ElementColourPropertyContainer(MenuProperty red, MenuProperty green, MenuProperty blue)
		{
			this.Properties = new List<MenuProperty>() { red, green, blue };
		}

		public MenuProperty Red
		{
			get { return this.Properties[0]; }
		}

		public MenuProperty Green
		{
			get { return this.Properties[1]; }
		}

		public MenuProperty Blue
		{
			get { return this.Properties[2]; }
		}

		/// <summary>
		/// Sets all three parameters as the owner before reporting them, so that the action
		/// receives the same normalised values that were stored.
		/// </summary>
		internal void WriteBack(System.Windows.Media.Color Colour)
		{
			var newRValue = Colour.GetNormalisedR();
			var newGValue = Colour.GetNormalisedG();
			var newBValue = Colour.GetNormalisedB();
			((ActionParameter)this.Red).SetValue(newRValue, MenuPropertyAuthorCredentials.Owner);
			((ActionParameter)this.Green).SetValue(newGValue, MenuPropertyAuthorCredentials.Owner);
			((ActionParameter)this.Blue).SetValue(newBValue, MenuPropertyAuthorCredentials.Owner);

			if (WriteBackAction != null)
			{
				var values = new Dictionary<string, object> {{ElementColourPropertyViewModel.RedId, newRValue}, {ElementColourPropertyViewModel.GreenId, newGValue}, {ElementColourPropertyViewModel.BlueId, newBValue}};
				WriteBackAction(values);
			}
		}
	}
}
