using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Registers a converter field, or a public method used as a converter, under <see cref="ConverterId"/>.
    /// A global converter is also found by its target type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MenuPropertyConverterAttribute : Attribute
    {
        public MenuPropertyConverterAttribute(string id, bool global = false)
        {
            ConverterId = id;
            Global = global;
        }

        public string ConverterId { get; private set; }

        public bool Global { get; private set; }
    }

    /// <summary>
    /// Registers a converter that casts script values to a parameter type (the "type:value" form).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MenuPropertyParameterConverterAttribute : MenuPropertyConverterAttribute
    {
        public MenuPropertyParameterConverterAttribute(string id, bool global = false)
            : base(id, global)
        { }
    }
}
