/*
 * A wheel control built on AttributeWheelBase that reports its own type id and style key and adds
 * two bindable strings: a function name, and a function value that reads back with a percent sign.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    public class ExchangeMappingWheel : AttributeWheelBase
    {
        public const string ItemTypeId = "ExchangeMappingWheel";

        public override string TypeId { get { return ItemTypeId; } }

        public ExchangeMappingWheel()
            : base()
        {

        }

        static ExchangeMappingWheel()
        {
            // Makes WPF look up this class's own default style rather than the base wheel's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExchangeMappingWheel), new FrameworkPropertyMetadata(typeof(ExchangeMappingWheel)));
        }

        public static readonly DependencyProperty ExchangeFunctionNameProperty =
            DependencyProperty.Register("ExchangeFunctionName", typeof(string), typeof(ExchangeMappingWheel), new PropertyMetadata(string.Empty));

        public string ExchangeFunctionName
        {
            get { return (string)GetValue(ExchangeFunctionNameProperty); }
            set { SetValue(ExchangeFunctionNameProperty, value); }
        }

        public static readonly DependencyProperty ExchangeFunctionValueProperty =
            DependencyProperty.Register("ExchangeFunctionValue", typeof(string), typeof(ExchangeMappingWheel), new PropertyMetadata(string.Empty));

        public string ExchangeFunctionValue
        {
            // The stored string is the format and "0.00" is the argument, so "{0}" reads back as
            // "0.00%", while "12.5", which has no placeholder, reads back as "12.5%".
            get { return string.Format((string)GetValue(ExchangeFunctionValueProperty), "0.00") + "%"; }
            set { SetValue(ExchangeFunctionValueProperty, value); }
        }
    }
}
