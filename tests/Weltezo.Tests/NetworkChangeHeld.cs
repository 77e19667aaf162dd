using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Weltezo.Tests
{
    /// <summary>
    /// Mono closes its network-change socket by number when the last NetworkAddressChanged handler is removed (as
    /// CitpController.Stop removes its own), and leaves that socket's handle to close the same number again when it is
    /// finalized: by then the number is another socket of the test run (the ACN sender, the panel service's). A handler
    /// held from the test assembly's load keeps the first such socket open for the whole run (later ones cannot bind
    /// beside it), so none is closed that way.
    /// </summary>
    static class NetworkChangeHeld
    {
        [ModuleInitializer]
        internal static void Hold() => NetworkChange.NetworkAddressChanged += delegate { };
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Runs the method when its assembly is first used (the attribute is not in .NET Framework 4.8).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
