namespace Weltezo.Titan.Controllers
{
    public class PatchController
    {
    }
}
