/*
 * Assembly-level attribute that maps an old full type name to the type it now lives in. A lookup
 * method searches an assembly's attributes for such a mapping. The search happens only when the
 * version in the requested assembly name differs from the loaded assembly's version. The first
 * matching attribute wins.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Weltezo.Menus.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MenuTypeForwardedToAttribute : Attribute
    {
        public string OldTypeName { get; protected set; }
        public Type ForwardedType { get; protected set; }

        public MenuTypeForwardedToAttribute(string oldTypeName, Type forwardedType)
        {
            // Forwarding to a type whose full name is unchanged is rejected, because the runtime's
            // TypeForwardedTo attribute covers that case.
            if(oldTypeName == forwardedType.FullName)
                throw new NotImplementedException("You are attempting to forward " + forwardedType.FullName + " to a new assembly and namespace but the namespace is unchanged.\nThis case is not supported you should use the attribute [assembly: TypeForwardedTo(" + forwardedType.FullName + ")] instead.");
            OldTypeName = oldTypeName;
            ForwardedType = forwardedType;
        }

        public static bool TryGetForwardedType(string type, string assemblyName, Assembly assembly, out Type forwardedType)
        {
            forwardedType = null;
            // With a null type name or assembly the method returns false without searching.
            if (type != null && assembly != null)
            {
                try
                {
                    AssemblyName name = new AssemblyName(assemblyName);
                    // With equal versions no mapping is searched and the result is false. A name
                    // that carries no version has a null Version, which differs from a loaded
                    // assembly's version, so the search still runs.
                    if (name.Version != assembly.GetName().Version)
                    {
                        forwardedType = assembly.GetCustomAttributes(typeof(MenuTypeForwardedToAttribute)).Cast<MenuTypeForwardedToAttribute>().Where(item => item.OldTypeName == type).Select(item => item.ForwardedType).FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    // Failures in parsing the name or reading attributes are logged, and the
                    // method then reports false.
                    MenuManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
            return forwardedType != null;
        }
    }
}
