using System;

namespace Weltezo.General.WpfControlLibrary.Effects;

/// <summary>
/// Locates the compiled pixel shaders, which are resources of this assembly.
/// </summary>
internal static class ShaderEffects
{
    public static Uri MakePackUri(string relativeFile)
    {
        var assemblyName = typeof(ShaderEffects).Assembly.GetName().Name;
        return new Uri("pack://application:,,,/" + assemblyName + ";component/" + relativeFile, UriKind.Absolute);
    }
}
