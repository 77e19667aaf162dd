namespace Weltezo.Titan.Controllers
{
    public class UserMacroController
    {
    }
}
