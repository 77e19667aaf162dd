/*
 * Parameterless callback whose bool return value goes back to the caller.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate bool CaptureSaveHandler();
}
