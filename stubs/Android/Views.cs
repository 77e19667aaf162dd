// Stand-in for Android's views and widgets (Android.Views, Android.Widget), only the members 001, 008 and 018 call.
// Plain: a view holds its properties (text, background, padding, layout parameters, tag), a view group holds its
// children in order; nothing is measured or drawn, so sizes stay 0. A test raises a view's events with
// PerformClick and PerformLongClick, as a touch would.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, CenterVertical = 16, Center = CenterHorizontal | CenterVertical }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The stand-in's screen: a phone's 480 by 800 pixels unless the host sets another size.</summary>
    public class Display : Java.Lang.Object
    {
        public int Width { get; set; } = 480;
        public int Height { get; set; } = 800;
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum WindowFeatures { None = 0, NoTitle = 1 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }
        protected View(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public Context Context { get; }
        public Resources Resources { get { return Context == null ? null : Context.Resources; } }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Drawable Background { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public bool LongClickable { get; set; }
        public bool Clickable { get; set; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }

        /// <summary>This view, or the first view under it with the id (depth first); null if none.</summary>
        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            var group = this as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = group.GetChildAt(i).FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T FindViewById<T>(int id) where T : View { return FindViewById(id) as T; }

        /// <summary>Queues the action on the UI thread (the main looper).</summary>
        public bool Post(Action action)
        {
            Looper.PostToMain(action);
            return true;
        }

        public void SetBackgroundResource(int id) { Background = Resources.GetDrawable(id); }
        public void SetBackgroundDrawable(Drawable drawable) { Background = drawable; }
        public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>Returns whether a handler took the long press.</summary>
        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs();
            LongClick?.Invoke(this, args);
            return args.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public int ChildCount { get { return children.Count; } }

        public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }

        public int IndexOfChild(View child) { return children.IndexOf(child); }

        public void AddView(View child) { AddView(child, -1); }

        /// <summary>Inserts the child at <paramref name="index"/> (-1: at the end).</summary>
        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (index < 0)
                children.Add(child);
            else
                children.Insert(index, child);
            child.Parent = this;
        }

        public void RemoveViewAt(int index) { RemoveView(GetChildAt(index)); }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    public enum LayoutRules { AlignParentBottom, AlignParentRight }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            readonly List<LayoutRules> rules = new List<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public IList<LayoutRules> Rules { get { return rules.AsReadOnly(); } }

            public void AddRule(LayoutRules rule)
            {
                if (!rules.Contains(rule))
                    rules.Add(rule);
            }
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        /// <summary>Held in the bar's range, 0 to 100, as the device does.</summary>
        public int Progress { get { return progress; } set { progress = Math.Max(0, Math.Min(100, value)); } }
        int progress;
    }

    public class ImageView : View
    {
        public enum ScaleType { FitCenter, FitEnd }

        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }
        public ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;

        public void SetImageResource(int id) { Drawable = Resources.GetDrawable(id); }
        public void SetImageDrawable(Drawable drawable) { Drawable = drawable; }
        public void SetScaleType(ScaleType scaleType) { ImageScaleType = scaleType; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }

            public float Weight { get; set; }
        }
    }

    public class TextView : View
    {
        readonly Drawable[] compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public float TextSize { get; set; }
        public Color TextColor { get; private set; }
        public GravityFlags Gravity { get; set; }
        public int TextAppearance { get; private set; }

        public void SetTextColor(Color color) { TextColor = color; }
        public void SetTextAppearance(Context context, int resId) { TextAppearance = resId; }

        /// <summary>Left, top, right and bottom.</summary>
        public Drawable[] GetCompoundDrawables() { return (Drawable[])compoundDrawables.Clone(); }

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            compoundDrawables[0] = left;
            compoundDrawables[1] = top;
            compoundDrawables[2] = right;
            compoundDrawables[3] = bottom;
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            SetCompoundDrawables(left, top, right, bottom);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }
}
