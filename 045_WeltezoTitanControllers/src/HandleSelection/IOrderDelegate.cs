/*
 * Supplies the maximum order and looks up a handle's existing X/Y order.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.HandleSelection
{
	public interface IOrderDelegate
	{
		float GetMaxOrder();
		bool GetExistingOrderForHandle(Handle handle, out float existingXOrder, out float existingYOrder);
	}
}
