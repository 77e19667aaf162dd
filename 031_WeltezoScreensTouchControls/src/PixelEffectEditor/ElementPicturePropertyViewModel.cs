/*
 * Holds a picture reference as an integer id and writes it to every selected element whenever it
 * changes. The id is shown as its decimal text in the "APicture" group, at index 0.
 */
using Weltezo.Menus;
using Weltezo.Screens.Touch.Helper;
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	internal class ElementPicturePropertyViewModel : ElementPropertyViewModel
	{
		public const string PicturePropertyId = "TitanId";

		private int titanId;

		public ElementPicturePropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
		}

		public int TitanId
		{
			get { return titanId; }
			set
			{
				// The equality guard skips notification and write-back when the same id is
				// assigned.
				if (titanId != value)
				{
					titanId = value;
					OnPropertyChanged(() => TitanId);
					SetPropertyValues();
				}
			}
		}

		private void SetPropertyValues()
		{
			if (SelectedElements != null)
			{
				foreach (ElementPropertyContainer element in SelectedElements)
				{
					element.WriteBack(TitanId);
				}
			}
		}

		protected override void OnValueChanged()
		{
			// An id of 42 displays as "42".
			DisplayValue = TitanId.ToString();
			
			base.OnValueChanged();
		}

		protected override string DisplayGroup
		{
			get
			{
				return "APicture";
			}
		}

		protected override double DisplayIndex
		{
			get
			{
				return 0;
			}
		}
	}
}
