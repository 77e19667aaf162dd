using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Implemented by objects that want to be able to perform selection and other operations with handle collections
    /// </summary>
    /// <typeparam name="THandle"></typeparam>
    public interface ISelectionFilter<THandle> where THandle : Handle
    {
        /// <summary>
        /// Return false to ignore selections altogether. (IE Clear would have no impact, because nothing will ever be selected anyway.)
        /// </summary>
        /// <returns></returns>
        bool CanClear();

        /// <summary>
        /// Return false to ignore any attempts at toggling the selection state of the item directly
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool CanToggle(HandleOrderPair<THandle> item);

        /// <summary>
        /// Return falseto ignore any attempts at selecting the item directly 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool CanAdd(HandleOrderPair<THandle> item);

        /// <summary>
        /// Return false to not allow removal of this item from the selection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool CanRemove(HandleOrderPair<THandle> item);

        /// <summary>
        /// Return false if it is not allowable under any circumstances to randomize this item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool CanRandomize(HandleOrderPair<THandle> item, FixtureLocation itemLocation);

        /// <summary>
        /// This will be called for each item for becoming selected or deselected.
        /// Note that it may not always be true that anything is selected, or that anything that IS selected is
        /// in the collection that is being filtered due to currently ongoing up and down operations
        /// </summary>
        /// <param name="item">The item to be selected or deselected</param>
        /// <param name="selected">Set this to true or false to control whether it is to be selected or deselected</param>
        /// <param name="skip">Set to true to indicate that the item should be deselected</param>
        void Filter(HandleOrderPair<THandle> item,  ref bool selected, out bool skip);


        /// <summary>
        /// This will be called for each item for becoming selected or deselected.
        /// Note that it may not always be true that anything is selected, or that anything that IS selected is
        /// in the collection that is being filtered due to currently ongoing up and down operations
        /// </summary>
        /// <param name="item">The item to be selected or deselected</param>
        /// <param name="selected">Set this to true or false to control whether it is to be selected or deselected</param>
        /// <param name="skip">Set to true to indicate that the item should be deselected</param>
        void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip);
    }
}
