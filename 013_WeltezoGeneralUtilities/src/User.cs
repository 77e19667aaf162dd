/*
 * Reports whether the current Windows identity is in the built-in Administrators role, returning
 * false instead of throwing when a SecurityException occurs.
 */
using System.Security;
using System.Security.Principal;

namespace Weltezo.General.Utilities
{
    public static class User
    {
        public static bool IsAdministrator()
        {
            try
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (SecurityException)
            {
                return false;
            }
        }
    }
}
