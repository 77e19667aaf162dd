/*
 * Lets a handle carry a show id that can be read and set.
 */
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles
{
    public interface IImportHandle
    {
        AcwShowId ShowId { get; set; }
    }
}
