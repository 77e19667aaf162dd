using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A service for finding handles and Titan Ids.
    /// </summary>
    public interface IHandleSearcher
    {
        /// <summary>
        /// The replacement for the GetHandle client 
        /// </summary>
        /// <param name="handleXmlNodeName"></param>
        /// <param name="userNumber"></param>
        /// <returns></returns>
        Handle GetHandleFromUserNumber(string handleXmlNodeName, AcwUserNumber userNumber);

        /// <summary>
        /// Finds a handle by its group node name and an integer id.
        /// </summary>
        Handle GetHandleFromId(string handleXmlNodeName, int id);

        /// <summary>
        /// Gets the handle from group and index.
        /// </summary>
        /// <param name="group">The handle xml node name.</param>
        /// <param name="index">The index.</param>
        /// <returns>The handle.</returns>
        /// <remarks>This method assumes that the handle object has handles of type Handle and IUserNumberSettable available.</remarks>
        Handle GetHandle(string group, int index);

        /// <summary>
        /// Gets the handle from group and index.
        /// </summary>
        /// <param name="group">The handle xml node name.</param>
        /// <param name="page">The page.</param>
        /// <param name="index">The index of a visible handle on a given page.</param>
        /// <returns>The handle.</returns>
        /// <remarks>This method assumes that the handle object has handles of type Handle and IUserNumberSettable available.</remarks>
        Handle GetHandle(string group, int page, int index);

        /// <summary>
        /// Gets the handle from the specified reference;
        /// </summary>
        /// <param name="handleReference">The handle reference.</param>
        /// <returns>The handle.</returns>
        Handle GetHandle(HandleReference handleReference);
    }
}
