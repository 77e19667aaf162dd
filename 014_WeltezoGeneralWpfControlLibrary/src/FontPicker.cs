/*
 * A font chooser control that keeps a selected font family, style, weight and text decorations in
 * dependency properties, so callers can bind to them. A list box is filled with the system font
 * families, and the bold, italic, underline and strikeout toggle buttons change the values. Each
 * property change runs a static callback that forwards to an instance method, which moves the list
 * selection or the button check states to match the new value. So the controls and the values stay
 * in step whether a change comes from a click or from outside code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;


namespace Weltezo.General.WpfControlLibrary
{
    /// <summary>
    /// Interaction logic for FontPicker.xaml
    /// </summary>
    public partial class FontPicker : UserControl
    {
        /// <summary>
        /// When no value is set, the family is a fixed default. A change runs
        /// OnFontFamilyValueChanged, which selects the matching list entry.
        /// </summary>
        public static readonly DependencyProperty FontFamilyValueProperty = DependencyProperty.Register("FontFamilyValue", typeof(FontFamily), typeof(FontPicker), new UIPropertyMetadata(new FontFamily("Arial"), OnFontFamilyValueChanged));
        public static readonly DependencyProperty FontStyleValueProperty = DependencyProperty.Register("FontStyleValue", typeof(FontStyle), typeof(FontPicker), new UIPropertyMetadata(FontStyles.Normal, OnFontStyleValueChanged));
        public static readonly DependencyProperty FontWeightValueProperty = DependencyProperty.Register("FontWeightValue", typeof(FontWeight), typeof(FontPicker), new UIPropertyMetadata(FontWeights.Regular, OnFontWeightValueChanged));
        /// <summary>
        /// The default is one empty collection object held in the property metadata. The click
        /// handlers never add to the current collection; they assign a new one, so SetValue sees a
        /// new reference and the change callback runs.
        /// </summary>
        public static readonly DependencyProperty FontDecorationCollectionProperty = DependencyProperty.Register("FontDecorationCollection", typeof(TextDecorationCollection), typeof(FontPicker), new UIPropertyMetadata(new TextDecorationCollection(), OnFontDecorationsValueChanged));
        /// <summary>
        /// This and ButtonStyle have no change callback and default to null, so they only store
        /// whatever style the caller assigns.
        /// </summary>
        public static readonly DependencyProperty FontListStyleProperty = DependencyProperty.Register("FontListStyle", typeof(Style), typeof(FontPicker), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(FontPicker), new UIPropertyMetadata(null));

        public FontPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read builds a new lazy sequence with one marker per installed family. It passes the
        /// control's own FontFamily, not FontFamilyValue, as the family used to display symbol
        /// fonts.
        /// </summary>
        public IEnumerable<FontFamilySymbolMarker> ListOfFontFamilies
        {
            get
            {
                return Fonts.SystemFontFamilies.Select(f => new FontFamilySymbolMarker(f, FontFamily));
            }
        }

        /// <summary>
        /// Wraps a font family for the list. The list can then show each family's name in that
        /// family, except for symbol fonts.
        /// </summary>
        public class FontFamilySymbolMarker
        {
            public FontFamilySymbolMarker(FontFamily family, FontFamily defaultFamily)
            {
                Family = family;
                DefaultFamily = defaultFamily;
            }
            private FontFamily DefaultFamily { get; set; }
            public FontFamily Family { get; private set; }
            public FontFamily DisplayedFontFamily
            {
                // Symbol fonts would draw their own names as symbols, so those entries fall back
                // to the default family and stay readable.
                get { return IsSymbolFont(Family) ? DefaultFamily : Family; }
            }
            static bool IsSymbolFont(FontFamily fontFamily)
            {
                GlyphTypeface gtf;
                // Only the family's first typeface is checked. If TryGetGlyphTypeface fails, gtf
                // stays null and the family counts as not a symbol font.
                fontFamily.GetTypefaces().First().TryGetGlyphTypeface(out gtf);
                return gtf != null && gtf.Symbol;
            }
        }

        /// <summary>
        /// This and the three other static callbacks cast the sender and do nothing if it is not a
        /// FontPicker. The old and new values in e are not used; the instance methods read the
        /// current property values again.
        /// </summary>
        public static void OnFontFamilyValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FontPicker control = sender as FontPicker;

            if (control != null)
            {
                control.OnFontFamilyChanged();
            }
        }

        public static void OnFontStyleValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FontPicker control = sender as FontPicker;

            if (control != null)
            {
                control.OnFontStyleValueChanged();
            }
        }

        public static void OnFontWeightValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FontPicker control = sender as FontPicker;

            if (control != null)
            {
                control.OnFontWeightValueChanged();
            }
        }

        public static void OnFontDecorationsValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FontPicker control = sender as FontPicker;

            if (control != null)
            {
                control.OnFontDecorationsValueChanged();
            }
        }

        protected void OnFontFamilyChanged()
        {
            // Goes through every item with no early exit, so if two entries share a Source, the
            // last one is selected. When FontFamilyValue is null, the selection is not changed.
            foreach (var font in fontListBox.Items)
            {
                var family = font as FontPicker.FontFamilySymbolMarker;
                // Families are matched by their Source string, not by object identity. A value
                // from outside can therefore select an entry built from a different FontFamily
                // instance.
                if (FontFamilyValue != null && family.Family.Source == FontFamilyValue.Source)
                {
                    fontListBox.SelectedItem = family;
                }
            }
            // Scrolls to whatever item is selected now. That is the previous selection if no entry
            // matched.
            fontListBox.ScrollIntoView(fontListBox.SelectedItem);
        }

        /// <summary>
        /// Writes the chosen family back to FontFamilyValue. If the selection is cleared or is not
        /// a marker, font is null and the value stays as it was.
        /// </summary>
        protected void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            var myListBox = e.Source as ListBox;
            var font = (myListBox.SelectedItem as FontFamilySymbolMarker);
            if (font != null)
            {
                FontFamilyValue = font.Family;
            }
        }

        protected void OnFontStyleValueChanged()
        {
            // Only exactly Italic checks the button, so Oblique shows as unchecked.
            if (FontStyleValue == FontStyles.Italic)
            {
                fontItalicButton.IsChecked = true;
            }
            else
            {
                fontItalicButton.IsChecked = false;
            }
        }

        protected void OnFontWeightValueChanged()
        {
            // Only exactly Bold checks the button. SemiBold, ExtraBold and other weights show as
            // unchecked.
            if (FontWeightValue == FontWeights.Bold)
            {
                fontBoldButton.IsChecked = true;
            }
            else
            {
                fontBoldButton.IsChecked = false;
            }
        }

        protected void OnFontDecorationsValueChanged()
        {
            // A null collection is treated like an empty one: both buttons are unchecked.
            if (FontDecorationCollection != null)
            {
                // An entry counts as underline or strikethrough by its Location, so any underline
                // pen style checks the button.
                if (FontDecorationCollection.Any<TextDecoration>(d => d.Location == TextDecorationLocation.Underline))
                {
                    fontUnderlineButton.IsChecked = true;
                }
                else
                {
                    fontUnderlineButton.IsChecked = false;
                }

                if (FontDecorationCollection.Any<TextDecoration>(d => d.Location == TextDecorationLocation.Strikethrough))
                {
                    fontStrikeoutButton.IsChecked = true;
                }
                else
                {
                    fontStrikeoutButton.IsChecked = false;
                }
            }
            else
            {
                fontUnderlineButton.IsChecked = false;
                fontStrikeoutButton.IsChecked = false;
            }
        }

        //
        // Font family value
        //
        public FontFamily FontFamilyValue
        {
            get { return (FontFamily)GetValue(FontFamilyValueProperty); }
            set { SetValue(FontFamilyValueProperty, value); }
        }

        //
        // Font style value
        //
        public FontStyle FontStyleValue
        {
            get { return (FontStyle)GetValue(FontStyleValueProperty); }
            set { SetValue(FontStyleValueProperty, value); }
        }

        //
        // Font weight value
        //
        public FontWeight FontWeightValue
        {
            get { return (FontWeight)GetValue(FontWeightValueProperty); }
            set { SetValue(FontWeightValueProperty, value); }
        }

        //
        // Font decoration collection value
        //
        public TextDecorationCollection FontDecorationCollection
        {
            get { return (TextDecorationCollection)GetValue(FontDecorationCollectionProperty); }
            set { SetValue(FontDecorationCollectionProperty, value); }
        }

        private void fontBoldButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Bold and Normal. Any weight other than Bold, such as SemiBold,
            // becomes Bold on the first click.
            if (FontWeightValue == FontWeights.Bold)
            {
                FontWeightValue = FontWeights.Normal;
            }
            else
            {
                FontWeightValue = FontWeights.Bold;
            }
        }

        private void fontPicker_Click(object sender, RoutedEventArgs e)
        {
        }


        private void fontItalicButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Italic and Normal. Oblique or any other style becomes Italic on the
            // first click.
            if (FontStyleValue == FontStyles.Italic)
            {
                FontStyleValue = FontStyles.Normal;
            }
            else
            {
                FontStyleValue = FontStyles.Italic;
            }
        }

        private void fontUnderlineButton_Click(object sender, RoutedEventArgs e)
        {
            if (FontDecorationCollection != null)
            {
                // Removing the underline rebuilds the collection from scratch with at most a
                // strikethrough. Other decorations, such as an overline or baseline, are dropped
                // as well.
                if (FontDecorationCollection.Any<TextDecoration>(d => d.Location == TextDecorationLocation.Underline))
                {
                    // Remove underline decoration
                    bool strikeout = false;

                    if (FontDecorationCollection.Any<TextDecoration>(d => d.Location == TextDecorationLocation.Strikethrough))
                    {
                        // Has strikethrough too.
                        strikeout = true;
                    }

                    // A new collection is built here, not changed in place, so the property gets a
                    // new reference and the buttons update through the change callback.
                    TextDecorationCollection newCollection = new TextDecorationCollection();

                    if (strikeout)
                    {
                        newCollection.Add(TextDecorations.Strikethrough);
                    }
                    FontDecorationCollection = newCollection;

                    return;
                }
            }

            // This is reached only when no underline was present, or when the collection is null.
            if (FontDecorationCollection != null)
            {
                // Clone gives a copy that can be changed even if the current collection is frozen,
                // and it keeps every existing decoration. Adding to the copy and assigning it
                // raises the change callback.
                TextDecorationCollection newCollection = FontDecorationCollection.Clone();
                newCollection.Add(TextDecorations.Underline);
                FontDecorationCollection = newCollection;
            }
            else
            {
                // A null collection is replaced by one that holds only the underline.
                TextDecorationCollection newCollection = new TextDecorationCollection();
                newCollection.Add(TextDecorations.Underline);
                FontDecorationCollection = newCollection;
            }
        }

        private void fontStrikeoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (FontDecorationCollection != null)
            {
                // Works like the underline handler with the roles swapped. Removing the
                // strikethrough keeps only an underline, if there was one.
                if (FontDecorationCollection.Any<TextDecoration>(d => d.Location == TextDecorationLocation.Strikethrough))
                {
                    // Remove strikeout decoration
                    bool underline = false;

                    if (FontDecorationCollection.Any<TextDecoration>(d => d.Location == TextDecorationLocation.Underline))
                    {
                        // Has underline too.
                        underline = true;
                    }

                    TextDecorationCollection newCollection = new TextDecorationCollection();

                    if (underline)
                    {
                        newCollection.Add(TextDecorations.Underline);
                    }
                    FontDecorationCollection = newCollection;

                    return;
                }
            }

            if (FontDecorationCollection != null)
            {
                // Cloning keeps the existing decorations and gives a new reference, so the button
                // states update. For example, a collection holding only an underline becomes
                // underline plus strikethrough.
                TextDecorationCollection newCollection = FontDecorationCollection.Clone();
                newCollection.Add(TextDecorations.Strikethrough);
                FontDecorationCollection = newCollection;
            }
            else
            {
                // A null collection is replaced by one that holds only the strikethrough.
                TextDecorationCollection newCollection = new TextDecorationCollection();
                newCollection.Add(TextDecorations.Strikethrough);
                FontDecorationCollection = newCollection;
            }
        }

        /// <summary>
        /// A style for the font list, stored as a dependency property so it can be set or bound
        /// from markup.
        /// </summary>
        public Style FontListStyle
        {
            get { return (Style)GetValue(FontListStyleProperty); }
            set { SetValue(FontListStyleProperty, value); }
        }

        /// <summary>
        /// A style for the toggle buttons, stored as a dependency property like FontListStyle.
        /// </summary>
        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }
    }
}
