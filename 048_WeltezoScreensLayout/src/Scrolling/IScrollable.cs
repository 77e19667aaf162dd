/*
 * Declares a contract for types that scroll in response to a ScrollRequest.
 */
namespace Weltezo.Screens.Layout.Scrolling
{
    public interface IScrollable
    {
        #region Methods (1) 

        // Public Methods (1) 

        void Scroll(ScrollRequest request);

        #endregion Methods
    }
}
