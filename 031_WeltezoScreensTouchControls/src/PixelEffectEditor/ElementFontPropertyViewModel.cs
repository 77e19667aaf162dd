/*
 * Edits an element's font family and style flags, mirrored as WPF font family, weight, style and
 * decoration values for binding. The constructor reads both context parameters, then derives the
 * WPF fields from the style flags. Setting a WPF property rebuilds the flags through
 * `SetStylePropertyFromWpf`, and the `Style` and `Font` setters write changes to every selected
 * `ElementFontPropertyContainer`. Each container stores the value and reports it through
 * `WriteBackAction`.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{	
	internal class ElementFontPropertyViewModel : ElementPropertyViewModel
	{
		public const string FontPropertyId = "FontFamily";
		public const string FontStyleId = "FontStyle";

		readonly string[] PropertyIdSet = new[] {FontPropertyId, FontStyleId};

		private string font;
		private PixelMapperFontStyle style;
		private System.Windows.Media.FontFamily wpfFontFamily;
		private System.Windows.FontWeight wpfFontWeight;
		private System.Windows.FontStyle wpfFontStyle;
		private System.Windows.TextDecorationCollection wpfTextDecorations;

		public ElementFontPropertyViewModel(ElementFontPropertyContainer properties) 
			: base(Enumerable.Repeat(properties, 1))
		{
			Name = "Font";
			// Order matters here: the WPF values are derived from `Style` and `Font`, so the
			// context must be read first.
			GetContextProperties();
			SetWpfPropertiesFromStyle();
		}

		public ElementFontPropertyContainer ContextProperty
		{
			get { return ContextElement as ElementFontPropertyContainer; }
		}

		private void GetContextProperties()
		{
			// Fields are set directly, so reading the context notifies no observers and writes
			// nothing back.
			font = System.Convert.ToString(((ActionParameter)ContextProperty.Font).Value);
			style = (PixelMapperFontStyle)System.Convert.ToInt32(((ActionParameter)ContextProperty.Style).Value);
		}

		public override IEnumerable<string> BoundPropertyIds
		{
			get { return PropertyIdSet; }
		}

		public string Font
		{
			get
			{
				return font;
			}
			set
			{
				// The equality guard keeps `WpfFontFamily` assignments that yield the same name
				// from writing back again.
				if (font != value)
				{
					font = value;
					OnPropertyChanged(() => Font);
					if (SelectedElements != null)
					{
						foreach (ElementFontPropertyContainer element in SelectedElements)
						{
							element.WriteBack(Font);
						}
					}
				}
			}
		}

		public PixelMapperFontStyle Style 
		{
			get { return style; }
			set
			{
				if (style != value)
				{
					style = value;
					OnPropertyChanged(() => Style);
					if (SelectedElements != null)
					{
						foreach (ElementFontPropertyContainer element in SelectedElements)
						{
							element.WriteBack(Style);
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the style flags from the WPF values. Bold weight adds Bold, italic adds
		/// Italic, and strike-through and underline decorations add their own flags. Assigning
		/// Style writes back only if the flags changed.
		/// </summary>
		private void SetStylePropertyFromWpf()
		{
			var newStyle = PixelMapperFontStyle.Regular;

			if (WpfFontStyle == FontStyles.Normal)
				newStyle |= PixelMapperFontStyle.Regular;

			if (WpfFontWeight == FontWeights.Bold)
				newStyle |= PixelMapperFontStyle.Bold;

			if (WpfFontStyle == FontStyles.Italic)
				newStyle |= PixelMapperFontStyle.Italic;

			if (WpfTextDecorations != null)
			{
				if (WpfTextDecorations.Any(s => s.Location == TextDecorationLocation.Strikethrough))
					newStyle |= PixelMapperFontStyle.Strikeout;

				if (WpfTextDecorations.Any(d => d.Location == TextDecorationLocation.Underline))
					newStyle |= PixelMapperFontStyle.Underline;
			}

			Style = newStyle;
		}

		private void SetWpfPropertiesFromStyle()
		{
			// Assigns the backing fields rather than the WPF properties, so no notification fires
			// and `SetStylePropertyFromWpf` is not re-entered. A field whose flag is clear keeps
			// its previous value.
			if ((Style & PixelMapperFontStyle.Regular) == PixelMapperFontStyle.Regular)
				wpfFontStyle = System.Windows.FontStyles.Normal;

			if ((Style & PixelMapperFontStyle.Bold) == PixelMapperFontStyle.Bold)
				wpfFontWeight = System.Windows.FontWeights.Bold;

			// This check comes after the `Regular` check, so when both flags are set, italic wins.
			if ((Style & PixelMapperFontStyle.Italic) == PixelMapperFontStyle.Italic)
				wpfFontStyle = System.Windows.FontStyles.Italic;

			if ((Style & PixelMapperFontStyle.Strikeout) == PixelMapperFontStyle.Strikeout)
			{
				// An existing collection is appended to, so strike-through and underline can both
				// be present.
				if(wpfTextDecorations != null)
					wpfTextDecorations.Add(TextDecorations.Strikethrough);
				else
				{
					var collection = new System.Windows.TextDecorationCollection();
					collection.Add(TextDecorations.Strikethrough);
					wpfTextDecorations = collection;
				}
			}

			if ((Style & PixelMapperFontStyle.Underline) == PixelMapperFontStyle.Underline)
			{
				if (wpfTextDecorations != null)
					wpfTextDecorations.Add(TextDecorations.Underline);
				else
				{
					var collection = new System.Windows.TextDecorationCollection();
					collection.Add(TextDecorations.Underline);
					wpfTextDecorations = collection;
				}
			}

			// `Font` is passed as the family name.
			wpfFontFamily = new FontFamily(Font);
		}

		public FontFamily WpfFontFamily
		{
			get { return wpfFontFamily; }
			set
			{ 
				wpfFontFamily = value;
				OnPropertyChanged(() => WpfFontFamily);
				// The family's string form becomes the font name. This reaches the `Font` setter
				// and writes back only when the name differs.
				Font = wpfFontFamily.ToString();
			}
		}

		public FontWeight WpfFontWeight
		{
			get { return wpfFontWeight; }
			set
			{
				wpfFontWeight = value;
				OnPropertyChanged(() => WpfFontWeight);
				SetStylePropertyFromWpf();
			}
		}

		public FontStyle WpfFontStyle
		{
			get { return wpfFontStyle; }
			set
			{
				wpfFontStyle = value;
				OnPropertyChanged(() => WpfFontStyle);
				SetStylePropertyFromWpf();
			}
		}

		public TextDecorationCollection WpfTextDecorations
		{
			get { return wpfTextDecorations; }
			set
			{
				wpfTextDecorations = value;
				OnPropertyChanged(() => WpfTextDecorations);
				SetStylePropertyFromWpf();
			}
		}

		protected override void OnValueChanged()
		{
			DisplayValue = Font;
		}

		protected override string DisplayGroup
		{
			get
			{
				return "AFont";
			}
		}

		protected override double DisplayIndex
		{
			get
			{
				return 1;
			}
		}
	}

	/// <summary>
	/// Holds the font and style properties in that order: index 0 is the font and index 1 is the
	/// style.
	/// </summary>
	internal class ElementFontPropertyContainer : ElementMultiPropertyContainer
	{
		public ElementFontPropertyContainer(MenuProperty font, MenuProperty style)
		{
			this.Properties = new List<MenuProperty>() { font, style };
		}

		public MenuProperty Font
		{
			get { return this.Properties[0]; }
		}

		public MenuProperty Style
		{
			get { return this.Properties[1]; }
		}

		/// <summary>
		/// Stores the name on the font parameter, then reports only that id and value.
		/// </summary>
		internal void WriteBack(string font)
		{
			var changed = new Dictionary<string, object> { {ElementFontPropertyViewModel.FontPropertyId, font } };
			((ActionParameter)this.Font).Value = font;
			WriteBackAction(changed);
		}

		internal void WriteBack(PixelMapperFontStyle style)
		{
			var changed = new Dictionary<string, object> { { ElementFontPropertyViewModel.FontStyleId, style } };
			((ActionParameter)this.Style).Value = style;
			WriteBackAction(changed);
		}
	}
}
