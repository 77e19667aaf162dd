using System.Collections.Generic;
using System.ComponentModel;

namespace Weltezo.Menus.Converters
{
    /// <summary>
    /// This converts values in both directions between an ActionParameter and a component. The
    /// Convert and ConvertBack pair must round-trip for the same targetParameter.
    /// </summary>
    public interface IMenuPropertyConverter
    {
        /// <summary>
        /// The type of converter to bind an output to (bool, string, int, float,...).
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// This is the runtime type that Convert produces for the component side. Id is the name by
        /// which it is bound.
        /// </summary>
        System.Type TargetType { get; }

        /// <summary>
        /// Convert a value from an ActionParameter class to a Component class.
        /// </summary>
        /// <param name="value">The input ActionParameter value.</param>
        /// <param name="targetParameter">The output ActionParameter type information.</param>
        /// <param name="parameter">Additional conversion properties.</param>
        /// <returns>The converted value.</returns>
        object Convert(object value, ConvertedActionParameter targetParameter, object parameter);

        /// <summary>
        /// Convert a value from a Component class to an ActionParameter class.
        /// </summary>
        /// <param name="value">The input value from a component.</param>
        /// <param name="targetParameter">The output type to convert to.</param>
        /// <param name="parameter">Additional conversion properties.</param>
        /// <returns>The value converted if valueChanged is true, else null.</returns>
        object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter);

        /// <summary>
        /// Convert a value from a Component class to an ActionParameter class.
        /// </summary>
        /// <param name="value">The input value from a component.</param>
        /// <param name="targetParameter">The output type to convert to.</param>
        /// <param name="parameter">Additional conversion properties.</param>
        /// <param name="valueChanged">True if the value has been changed, false otherwise.</param>
        /// <returns>The converted value.</returns>
        object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter, out bool valueChanged);
    }

    /// <summary>
    /// This merges several bound parameters into one value. There is no ConvertBack, so binding
    /// through it is one-way only.
    /// </summary>
    public interface IMultiPropertyConverter
    {
        /// <summary>
        /// This is the identifier under which the converter is bound.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Convert a collection of properties to a single output value.
        /// </summary>
        /// <param name="values">An enumerable collection of bound properties.</param>
        /// <param name="parameter">Additional conversion properties.</param>
        object Convert(IEnumerable<ActionParameter> values, object parameter);
    }
}
