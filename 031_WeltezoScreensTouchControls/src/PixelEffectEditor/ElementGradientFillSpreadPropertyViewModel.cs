/*
 * Lets the user choose how a gradient fill spreads, from a popup. The `SelectSpreadMode` command
 * closes the popup and sets `Spread`. The `Spread` setter notifies observers and writes the value
 * to each selected element. The starting value comes from the context property's value converted
 * to an integer enum.
 */
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	class ElementGradientFillSpreadPropertyViewModel : ElementPropertyViewModel
	{
		public const string SpreadModePropertyId = "SpreadMode";

		private GradientFillSpread spread;
		private bool spreadModePopupOpen;
		private ICommand selectSpreadMode;

		public ElementGradientFillSpreadPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
			Name = "Spread Mode";
			SelectSpreadMode = new DelegateCommand<GradientFillSpread?>(SelectSpreadModeValue);
		}

		public ElementPropertyContainer ContextProperty
		{
			get { return ContextElement as ElementPropertyContainer; }
		}

		protected override void InitialiseProperties()
		{
			// The stored value must be convertible by `Convert.ToInt32` before it is cast to the
			// enum.
			spread = (GradientFillSpread)System.Convert.ToInt32(((ActionParameter)ContextProperty.Property).Value);
		}

		private void SetPropertyValues()
		{
			if (SelectedElements != null)
			{
				foreach (ElementPropertyContainer element in SelectedElements)
				{
					element.WriteBack(Spread);
				}
			}
		}

		public GradientFillSpread Spread
		{
			get { return spread; }
			set
			{
				// There is no equality check, so reselecting the same mode writes it back again.
				spread = value;
				OnPropertyChanged(() => Spread);
				SetPropertyValues();
			}
		}

		private void SelectSpreadModeValue(GradientFillSpread? commandParameter)
		{
			SpreadModePopupOpen = false;
			// A null command parameter falls back to `Pad`.
			Spread = commandParameter ?? GradientFillSpread.Pad;
		}

		protected override void OnValueChanged()
		{
			// The display text is the enum member name.
			DisplayValue = Spread.ToString();
		}

		protected override string DisplayGroup
		{
			get
			{
				// Shares the "Colour" group with the colour editor and takes position 4 within it.
				return "Colour";
			}
		}

		protected override double DisplayIndex
		{
			get
			{
				return 4;
			}
		}

		public bool SpreadModePopupOpen
		{
			get { return spreadModePopupOpen; }
			set
			{
				if (spreadModePopupOpen != value)
				{
					spreadModePopupOpen = value;
					OnPropertyChanged(() => SpreadModePopupOpen);
				}
			}
		}

		public ICommand SelectSpreadMode
		{
			get { return selectSpreadMode; }
			set
			{
				if (selectSpreadMode != value)
				{
					selectSpreadMode = value;
					OnPropertyChanged(() => SelectSpreadMode);
				}
			}
		}
	}
}
