// Stand-in for Android's views and widgets (Android.Views, Android.Widget), only the members 001, 008 and 018 call.
// Plain: a view holds its properties (text, background, padding, layout parameters, tag), a view group holds its
// children in order; nothing is measured or drawn, so sizes stay 0. A test raises a view's events with
// PerformClick and PerformLongClick, as a touch would, and feeds touches and keys with DispatchTouchEvent and
// DispatchKeyEvent. Layouts are inflated from the app's embedded layout XML (LayoutInflater); list and grid
// views make one child per adapter item. The UI thread's rules are the host's: it calls these on that thread.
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

    public enum Keycode { Enter = 66 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent() { }
        public MotionEventActions Action { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { Action = action, X = x, Y = y };
        }
    }

    /// <summary>Turns a view's touches into a tap (down and up with no move) or scrolls (each move's distance since the last).</summary>
    public class GestureDetector : Java.Lang.Object
    {
        readonly SimpleOnGestureListener listener;
        MotionEvent down, last;
        bool scrolled;

        public GestureDetector(SimpleOnGestureListener listener) { this.listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = last = e;
                    scrolled = false;
                    return true;
                case MotionEventActions.Move:
                    if (down == null)
                        return false;
                    // Any Move counts as a scroll here, however small; Android's GestureDetector
                    // ignores movement within the touch slop, so a slightly shaky tap still counts
                    // as a tap there.
                    scrolled = true;
                    var handled = listener.OnScroll(down, e, last.X - e.X, last.Y - e.Y);
                    last = e;
                    return handled;
                default:
                    // The tap is confirmed at once on Up. Android's OnSingleTapConfirmed waits for
                    // the double-tap timeout to pass without a second tap.
                    var tap = down != null && !scrolled && listener.OnSingleTapConfirmed(e);
                    down = null;
                    return tap;
            }
        }

        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnSingleTapConfirmed(MotionEvent e) { return false; }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
        }
    }

    /// <summary>Makes views from the app's layout resources: the app embeds each as "layout/NAME.axml" (see Android.Content.Res.AppResources).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

        /// <summary>Returns the root when the layout is attached to it, else the layout's own top view.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(AppResources.Layout(resource));
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        /// <summary>An element names a widget (Android.Widget/Android.Views) or a Java class of a registered package; android:id, android:text and android:orientation are applied.</summary>
        View Create(System.Xml.Linq.XElement element)
        {
            var type = AppResources.ViewType(element.Name.LocalName);
            var attrs = new AttributeSet(element);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? Activator.CreateInstance(type, context, attrs) : Activator.CreateInstance(type, context));
            var id = attrs.GetAttributeValue("id");
            if (id != null)
                view.Id = AppResources.Id(id.Substring(id.IndexOf('/') + 1));
            var text = attrs.GetAttributeValue("text");
            if (text != null && view is Android.Widget.TextView)
                ((Android.Widget.TextView)view).Text = text;
            var orientation = attrs.GetAttributeValue("orientation");
            if (orientation != null && view is Android.Widget.LinearLayout)
                ((Android.Widget.LinearLayout)view).Orientation = orientation == "vertical" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            view.OnFinishInflate();
            return view;
        }

        class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly System.Xml.Linq.XElement element;
            public AttributeSet(System.Xml.Linq.XElement element) { this.element = element; }
            public string GetAttributeValue(string name)
            {
                foreach (var attribute in element.Attributes())
                    if (attribute.Name.LocalName == name)
                        return attribute.Value;
                return null;
            }
        }
    }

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
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get { return Left + Width; } }
        public int Bottom { get { return Top + Height; } }
        public bool Selected { get; set; }
        public bool IsFocused { get; private set; }
        /// <summary>The window's token: null, the stand-in has no windows.</summary>
        public IBinder WindowToken { get { return null; } }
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
            // FindViewById(-1) matches a view that has no id here (Id defaults to -1). Android's
            // View.findViewById returns null for NO_ID (-1) without searching.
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

        /// <summary>Inflates the layout into <paramref name="root"/> (when given) and returns the root.</summary>
        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            return new LayoutInflater(context).Inflate(resource, root);
        }

        /// <summary>
        /// This stub always succeeds and never clears focus from another view, so several views can
        /// report IsFocused at once. On Android only one view holds focus, and RequestFocus returns
        /// false for a view that cannot take focus.
        /// </summary>
        public bool RequestFocus() { IsFocused = true; return true; }

        /// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
        public void Invalidate() { }

        protected internal virtual void OnFinishInflate() { }

        protected virtual void DispatchDraw(Canvas canvas) { }

        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<KeyEventArgs> KeyPress;

        /// <summary>A touch on this view: the Touch handlers take it, else OnTouchEvent.</summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public bool DispatchKeyEvent(KeyEvent e)
        {
            var args = new KeyEventArgs(false, e.KeyCode, e);
            KeyPress?.Invoke(this, args);
            return args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        /// <summary>Queues the action on the UI thread (the main looper).</summary>
        public bool Post(Action action)
        {
            // The action goes to the main looper at once. Android holds an action posted to a view
            // that is not attached to a window until the view is attached, and no view is ever
            // attached here.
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
        /// <summary>Not called: the stand-in has no windows.</summary>
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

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
        protected ViewGroup(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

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
        public FrameLayout(Context context) : base(context) { }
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
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Indeterminate { get; set; }
        /// <summary>Held in the bar's range, 0 to 100, as the device does.</summary>
        public int Progress { get { return progress; } set { progress = Math.Max(0, Math.Min(100, value)); } }
        int progress;
    }

    public class ImageView : View
    {
        public enum ScaleType { FitCenter, FitEnd }

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Drawable { get; private set; }
        public ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;

        public void SetImageResource(int id) { Drawable = Resources.GetDrawable(id); }
        public void SetImageDrawable(Drawable drawable) { Drawable = drawable; }
        public void SetScaleType(ScaleType scaleType) { ImageScaleType = scaleType; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        string text;
        public string Text
        {
            // A new TextView's Text is null here until it is set; on Android getText starts as an
            // empty string.
            get { return text; }
            set
            {
                text = value;
                OnTextChanged();
            }
        }

        protected virtual void OnTextChanged() { }
        /// <summary>
        /// This stub starts TextSize at 0; an Android TextView starts with a nonzero default size
        /// from its theme.
        /// </summary>
        public float TextSize { get; set; }
        public Color TextColor { get; private set; }
        public GravityFlags Gravity { get; set; }
        public int TextAppearance { get; private set; }

        public void SetTextColor(Color color) { TextColor = color; }
        /// <summary>
        /// Only the resource id is recorded: no style is applied to size or color, unlike Android.
        /// </summary>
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
            // Same as SetCompoundDrawables here. Android's WithIntrinsicBounds also sets each
            // drawable's bounds to its intrinsic size, and plain SetCompoundDrawables needs bounds
            // already set.
            SetCompoundDrawables(left, top, right, bottom);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A text box: AfterTextChanged follows each change of Text (the user's typing sets Text).</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool SelectAllOnFocus { get; private set; }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

        public void SetSelectAllOnFocus(bool selectAllOnFocus) { SelectAllOnFocus = selectAllOnFocus; }

        public void SetSelection(int start, int stop)
        {
            var length = (Text ?? string.Empty).Length;
            if (start < 0 || stop < 0 || start > length || stop > length)
                throw new IndexOutOfRangeException("setSelection(" + start + ", " + stop + ") out of range for length " + length);
            SelectionStart = start;
            SelectionEnd = stop;
        }

        protected override void OnTextChanged()
        {
            AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(new Android.Text.SpannableStringBuilder(Text)));
        }
    }

    /// <summary>Shows one of its children (DisplayedChild); the others are gone.</summary>
    public class ViewFlipper : FrameLayout
    {
        public ViewFlipper(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool MeasureAllChildren { get; private set; } = true;
        public void SetMeasureAllChildren(bool measureAll) { MeasureAllChildren = measureAll; }

        /// <summary>
        /// Children keep their own visibility until DisplayedChild is first set, so after inflation
        /// every child is visible here. Android's ViewFlipper hides each child after the first as
        /// it is added.
        /// </summary>
        public int DisplayedChild
        {
            get { return displayed; }
            set
            {
                displayed = value >= ChildCount ? 0 : value < 0 ? ChildCount - 1 : value;
                for (int i = 0; i < ChildCount; i++)
                    GetChildAt(i).Visibility = i == displayed ? ViewStates.Visible : ViewStates.Gone;
            }
        }
        int displayed;
    }

    /// <summary>Hands a list or grid its items' views; NotifyDataSetChanged makes the views showing it ask again.</summary>
    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event EventHandler Changed;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int ViewTypeCount { get { return 1; } }
        public virtual int GetItemViewType(int position) { return 0; }

        public void NotifyDataSetChanged() { Changed?.Invoke(this, EventArgs.Empty); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) { return this[position] as Java.Lang.Object; }
    }

    public abstract class ArrayAdapter : BaseAdapter
    {
        internal ArrayAdapter(Context context) { Context = context; }
        public Context Context { get; }
        public override Java.Lang.Object GetItem(int position) { return ItemAt(position) as Java.Lang.Object; }
        internal abstract object ItemAt(int position);
    }

    /// <summary>Keeps its items in the list it is given: Add and Clear change that list.</summary>
    public class ArrayAdapter<T> : ArrayAdapter
    {
        readonly IList<T> items;
        readonly int resource;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context)
        {
            resource = textViewResourceId;
            items = objects;
        }

        public override int Count { get { return items.Count; } }
        public new T GetItem(int position) { return items[position]; }
        internal override object ItemAt(int position) { return items[position]; }
        public override long GetItemId(int position) { return position; }
        /// <summary>
        /// Add and Clear change the list but, unlike Android's ArrayAdapter, do not call
        /// NotifyDataSetChanged. A list or grid showing this adapter is not rebuilt until that is
        /// called.
        /// </summary>
        public void Add(T item) { items.Add(item); }
        public void Clear() { items.Clear(); }

        /// <summary>The item's text in a new row from the layout resource (a TextView).</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? new LayoutInflater(Context).Inflate(resource, parent, false));
            view.Text = Convert.ToString(items[position]);
            return view;
        }
    }

    /// <summary>Holds one child per adapter item, remade when the adapter's data change (a child of the same view type is handed back for reuse).</summary>
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        List<int> types = new List<int>();

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public BaseAdapter Adapter
        {
            get { return adapter; }
            set
            {
                if (adapter != null)
                    adapter.Changed -= Adapter_Changed;
                adapter = value;
                if (adapter != null)
                    adapter.Changed += Adapter_Changed;
                Adapter_Changed(this, EventArgs.Empty);
            }
        }

        void Adapter_Changed(object sender, EventArgs e)
        {
            var old = new List<View>();
            for (int i = 0; i < ChildCount; i++)
                old.Add(GetChildAt(i));
            var oldTypes = types;
            RemoveAllViews();
            types = new List<int>();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                var type = adapter.GetItemViewType(i);
                var convert = i < old.Count && oldTypes[i] == type ? old[i] : null;
                AddView(adapter.GetView(i, convert, this));
                types.Add(type);
            }
        }

        /// <summary>The tap a touch on an item would make.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        /// <summary>The long press a touch on an item would make; returns whether a handler took it.</summary>
        public bool PerformItemLongClick(View view, int position, long id)
        {
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick?.Invoke(this, args);
            return ItemLongClick != null && args.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class GridView : AdapterView
    {
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
