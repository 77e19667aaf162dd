/*
 * Lets the user pick the effect's fill behaviour from a popup. Choosing an entry runs
 * `SelectFillBehaviour`, which closes the popup and sets `FillBehaviour`. That setter notifies
 * observers and writes the value to every selected element. The initial value is read from the
 * context property as an integer enum.
 */
using System;
using System.Collections.Generic;
using Weltezo.Titan.PixelMapper.Info;
using Microsoft.Practices.Prism.Commands;
using System.Linq;
using System.Windows.Input;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	class ElementFillBehaviourPropertyViewModel : ElementPropertyViewModel
	{
		private EffectFillBehaviour fillBehaviour;
		private bool fillBehaviourPopupOpen;
		private ICommand selectFillBehaviour;
		private bool showStopSpawning;

		public ElementFillBehaviourPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
			Name = "And Then";
			SelectFillBehaviour = new DelegateCommand<EffectFillBehaviour?>(SelectFillBehaviourValue);
			// True only when every container's id is "FillBehaviour". An empty sequence also gives
			// true.
			ShowStopSpawning = properties.All(p => p.Id == "FillBehaviour");
		}

		public ElementPropertyContainer ContextProperty
		{
			get { return ContextElement as ElementPropertyContainer; }
		}

		protected override void InitialiseProperties()
		{
			// The parameter value is converted to an integer and cast, so its stored form must be
			// convertible by `Convert.ToInt32`.
			fillBehaviour = (EffectFillBehaviour)Convert.ToInt32(((ActionParameter)ContextProperty.Property).Value);
		}

		private void SetPropertyValues()
		{
			if (SelectedElements != null)
			{
				foreach (ElementPropertyContainer element in SelectedElements)
				{
					element.WriteBack(FillBehaviour);
				}
			}
		}

		public EffectFillBehaviour FillBehaviour
		{
			get { return fillBehaviour; }
			set
			{
				// There is no equality check, so picking the current value again still writes it
				// back to all selected elements.
				fillBehaviour = value;
				OnPropertyChanged(() => FillBehaviour);
				SetPropertyValues();
			}
		}

		private void SelectFillBehaviourValue(EffectFillBehaviour? commandParameter)
		{
			FillBehaviourPopupOpen = false;
			// A null command parameter falls back to `StopIfFilled`.
			FillBehaviour = commandParameter ?? EffectFillBehaviour.StopIfFilled;
		}

		protected override void OnValueChanged()
		{
			DisplayValue = FillBehaviour.ToString();
		}

		public bool FillBehaviourPopupOpen
		{
			get { return fillBehaviourPopupOpen; }
			set
			{
				if (fillBehaviourPopupOpen != value)
				{
					fillBehaviourPopupOpen = value;
					OnPropertyChanged(() => FillBehaviourPopupOpen);
				}
			}
		}

		public ICommand SelectFillBehaviour
		{
			get { return selectFillBehaviour; }
			set
			{
				if (selectFillBehaviour != value)
				{
					selectFillBehaviour = value;
					OnPropertyChanged(() => SelectFillBehaviour);
				}
			}
		}

		public bool ShowStopSpawning
		{
			get { return showStopSpawning; }
			set
			{
				if (showStopSpawning != value)
				{
					showStopSpawning = value;
					OnPropertyChanged(() => ShowStopSpawning);
				}
			}
		}
	}
}
