/*
 * Adapts control creation to Android, where every view needs a Context: the parameterless factory
 * method throws, so callers pass a Context that is handed to the stored delegate.
 */
using Android.Content;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Droid.Layout
{
    public class DroidScreenControlFactory : ScreenControlFactory
    {
         public DroidScreenControlFactory(NewControlHandler newDelegate)
        {
            this.newDelegate = newDelegate;
        }

        public delegate IScreenControl NewControlHandler(Context context);

        public override IScreenControl NewControl()
        {
            throw new System.InvalidOperationException("Can't create android controls without context");
        }

        public IScreenControl NewControl(Context context)
        {
            return newDelegate(context);
        }

        private NewControlHandler newDelegate;
    }
}
