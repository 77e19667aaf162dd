using System.Collections.Generic;

namespace Weltezo.Menus
{
    /// <summary>
    /// A link to several properties whose values a multi converter combines into one.
    /// </summary>
    public class MultiPropertyLink
    {
        public List<MenuPropertyLink> Properties { get; } = new List<MenuPropertyLink>();

        public string ConverterId { get; set; }

        public object ConverterParameter { get; set; }
    }
}
