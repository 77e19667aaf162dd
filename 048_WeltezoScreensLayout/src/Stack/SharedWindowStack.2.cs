/*
 * Keeps one process-wide WindowStack in a static slot, null until something assigns it.
 */
namespace Weltezo.Screens.Layout.Stack
{
	public class SharedWindowStack
	{
		private static WindowStack sharedStack;

		public static WindowStack SharedStack
		{
			get { return SharedWindowStack.sharedStack; }
			set { SharedWindowStack.sharedStack = value; }
		}
	}
}
