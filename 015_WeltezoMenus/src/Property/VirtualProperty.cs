
/*
 * ActionParameter carrying a MenuPropertyAttribute and a reflected FieldInfo.
 */
using System.Reflection;

namespace Weltezo.Menus.Property
{
    public class VirtualProperty : ActionParameter
    {
        public MenuPropertyAttribute Information { get; set; }
        public FieldInfo MemberVariableInformation { get; set; }
    }
}
