/*
 * Skinnable level display with dependency properties for a level, its minimum and maximum, a
 * percentage flag and a text, which default to 0, 0, 1, true and empty. Layout properties are
 * always applied asynchronously: OnPropertiesChanged only queues PropertyChanged on the
 * dispatcher, which then runs the base handling and copies each key that is present onto the
 * matching property.
 */
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("WheelLevelView")]
    public class LevelView : SkinableScreenControl
    {
        static LevelView()
        {
            LevelView.LevelProperty = DependencyProperty.Register("Level", typeof(float), typeof(LevelView), new FrameworkPropertyMetadata(0f, FrameworkPropertyMetadataOptions.None));
            LevelView.MinLevelProperty = DependencyProperty.Register("MinLevel", typeof(float), typeof(LevelView), new UIPropertyMetadata(0f));
            LevelView.MaxLevelProperty = DependencyProperty.Register("MaxLevel", typeof(float), typeof(LevelView), new UIPropertyMetadata(1f));
            LevelView.ShowPercentageProperty = DependencyProperty.Register("ShowPercentage", typeof(bool), typeof(LevelView), new UIPropertyMetadata(true));
            LevelView.TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LevelView), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LevelView), new FrameworkPropertyMetadata(typeof(LevelView)));
        }

        public static readonly DependencyProperty LevelProperty;
        public float Level
        {
            get { return (float)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        public static readonly DependencyProperty MinLevelProperty;
        public float MinLevel
        {
            get { return (float)GetValue(MinLevelProperty); }
            set { SetValue(MinLevelProperty, value); }
        }

        public static readonly DependencyProperty MaxLevelProperty;
        public float MaxLevel
        {
            get { return (float)GetValue(MaxLevelProperty); }
            set { SetValue(MaxLevelProperty, value); }
        }

        public static readonly DependencyProperty ShowPercentageProperty;
        public bool ShowPercentage
        {
            get { return (bool)GetValue(ShowPercentageProperty); }
            set { SetValue(ShowPercentageProperty, value); }
        }

        /// <summary>
        /// Unboxes the value as float, so a boxed double or int throws InvalidCastException. It
        /// returns true for 0 to 1 inclusive, so 0.5f is valid and 1.2f is not; it checks this
        /// fixed range, not MinLevel and MaxLevel.
        /// </summary>
        public static bool IsValidLevel(object value)
        {
            var level = (float)value;
            return level >= 0 && level <= 1;
        }

        public static readonly DependencyProperty TextProperty;
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// This does not check the thread first, so even a call made on the UI thread is deferred
        /// until the dispatcher processes Normal-priority work.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidHandler(PropertyChanged));
        }

        private void PropertyChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (this.Properties.ContainsKey("Text"))
                {
                    // A non-string value makes Text null instead of throwing.
                    Text = this.Properties["Text"].Value as string;
                }

                if (this.Properties.ContainsKey("Level"))
                {
                    // Convert.ToSingle accepts numbers and numeric strings, so 1 gives 1f and
                    // "0.5" gives 0.5f under a culture that uses a dot. Strings are parsed with
                    // the current culture, and null gives 0.
                    Level = Convert.ToSingle(this.Properties["Level"].Value);
                }

                if (this.Properties.ContainsKey("MinLevel"))
                {
                    MinLevel = Convert.ToSingle(this.Properties["MinLevel"].Value);
                }

                if (this.Properties.ContainsKey("MaxLevel"))
                {
                    MaxLevel = Convert.ToSingle(this.Properties["MaxLevel"].Value);
                }

                bool showpercentage;
                // ShowPercentage changes only when TryGetPropertyBoolean reports success.
                if (this.TryGetPropertyBoolean("ShowPercentage", out showpercentage) == true)
                {
                    this.ShowPercentage = showpercentage;
                }
            }
        }
    }
}
