// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Webkit and the accessibility and
// input-method managers: a view tree with ids, layout parameters, measuring, layout, touch dispatch and
// state, drawn by nobody; layouts are inflated from the XML the app ships (see Resources).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum LayerType { None = 0, Software = 1, Hardware = 2 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
	public enum DragAction { Started = 1, Location = 2, Drop = 3, Ended = 4, Entered = 5, Exited = 6 }
	public enum WindowFeatures { NoTitle = 1 }

	[Flags]
	public enum GravityFlags { CenterVertical = 16, Bottom = 80 }

	public interface IViewParent : IJavaObject { }

	public abstract class InputEvent : Java.Lang.Object { }

	public sealed class MotionEvent : InputEvent
	{
		MotionEvent(long eventTime, MotionEventActions action, float x, float y) { EventTime = eventTime; Action = action; RawX = x; RawY = y; }
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(eventTime, action, x, y);
		public MotionEventActions Action { get; }
		public MotionEventActions ActionMasked => Action;
		public long EventTime { get; }
		public float RawX { get; }
		public float RawY { get; }
		/// <summary>
		/// Both coordinates are taken straight from the values given to Obtain, so GetX equals
		/// RawX. Android's GetX is relative to the view that receives the event, while RawX is on
		/// the screen. Obtain also drops downTime and metaState.
		/// </summary>
		public float GetX() => RawX;
		public float GetY() => RawY;
	}

	public sealed class DragEvent : Java.Lang.Object
	{
		public DragEvent(DragAction action, ClipDescription description) { Action = action; ClipDescription = description; }
		public DragAction Action { get; }
		public ClipDescription ClipDescription { get; }
	}

	public class View : Java.Lang.Object
	{
		IOnTouchListener touchListener;
		IOnDragListener dragListener;

		public View(Context context) { Context = context; }
		/// <summary>
		/// The attributes are ignored here. Android's View constructor reads layout attributes from
		/// attrs and the style.
		/// </summary>
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = Android.App.Application.Context; }

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<DragEventArgs> Drag;
		public event EventHandler<GenericMotionEventArgs> GenericMotion;

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public int Id { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewStates Visibility { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public float Alpha { get; set; } = 1;
		public Drawable Background { get; set; }
		public string ContentDescription { get; set; }
		public bool IsInEditMode => false;
		/// <summary>
		/// In this stub the token is always null. Android gives the window's token while the view
		/// is attached.
		/// </summary>
		public IBinder WindowToken => null;
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }

		public virtual T FindViewById<T>(int id) where T : View => id == Id ? this as T : null;
		public View FindViewById(int id) => FindViewById<View>(id);

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
		/// <summary>
		/// The spec's size is taken for every mode. Android's default OnMeasure uses the suggested
		/// minimum size when the mode is Unspecified.
		/// </summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

		public void Layout(int l, int t, int r, int b)
		{
			var changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l; Top = t; Right = r; Bottom = b;
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		/// <summary>
		/// Only OnDraw runs. Android's Draw also paints the background and, for a group, its
		/// children.
		/// </summary>
		public virtual void Draw(Canvas canvas) => OnDraw(canvas);
		protected virtual void OnDraw(Canvas canvas) { }
		/// <summary>
		/// These four calls do nothing. Android schedules a redraw or a new layout pass.
		/// </summary>
		public void Invalidate() { }
		public void PostInvalidate() { }
		public void RequestLayout() { }
		public void SetWillNotDraw(bool willNotDraw) { }
		public virtual void SetLayerType(LayerType layerType, Paint paint) { }
		public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public virtual void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new ResourceDrawable(resid);
		public virtual void ClearFocus() { }

		public void GetLocationOnScreen(int[] location)
		{
			int x = Left, y = Top;
			for (var p = Parent as View; p != null; p = p.Parent as View) { x += p.Left; y += p.Top; }
			location[0] = x; location[1] = y;
		}

		public virtual IParcelable OnSaveInstanceState() => new Bundle();
		public virtual void OnRestoreInstanceState(IParcelable state) { }

		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
		public void SetOnDragListener(IOnDragListener l) => dragListener = l;

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && touchListener.OnTouch(this, e))
				return true;
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled) return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>
		/// Always false here, so a touch never raises Click. Android's OnTouchEvent performs the
		/// click when a clickable view is released.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		/// <summary>A tap: the click handlers run.</summary>
		public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }

		static ClipData dragged;

		/// <summary>The view takes touches or drag events (a listener or handler is set).</summary>
		public bool TakesTouch => touchListener != null || Touch != null || Click != null;
		public bool TakesDrag => dragListener != null || Drag != null;

		/// <summary>A drag starts: the finger now carries the data until it is lifted (DropDrag).</summary>
		public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
		{
			// The data is only kept until DropDrag. Android delivers Started events to the views
			// at once, draws the shadow and keeps the local state and flags, all of which are
			// ignored here.
			dragged = data;
			return true;
		}

		public virtual bool DispatchDragEvent(DragEvent e)
		{
			if (dragListener != null)
				return dragListener.OnDrag(this, e);
			if (Drag == null)
				return false;
			var args = new DragEventArgs(true, e);
			Drag(this, args);
			return args.Handled;
		}

		/// <summary>The finger carrying a drag is lifted over target, as the system runs it: the views
		/// of the window that take drags get STARTED, the target ENTERED and DROP, then all ENDED.
		/// False when no drag is in progress.</summary>
		public static bool DropDrag(View window, View target)
		{
			var data = dragged;
			dragged = null;
			if (data == null)
				return false;
			var views = new List<View>();
			void Collect(View v)
			{
				if (v.Visibility != ViewStates.Visible) return;
				if (v.TakesDrag) views.Add(v);
				if (v is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Collect(g.GetChildAt(i));
			}
			Collect(window);
			var taking = views.Where(v => v.DispatchDragEvent(new DragEvent(DragAction.Started, data.Description))).ToList();
			if (taking.Contains(target))
			{
				target.DispatchDragEvent(new DragEvent(DragAction.Entered, data.Description));
				target.DispatchDragEvent(new DragEvent(DragAction.Drop, data.Description));
			}
			foreach (var v in taking)
				v.DispatchDragEvent(new DragEvent(DragAction.Ended, data.Description));
			return true;
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
		}

		public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
		public interface IOnDragListener : IJavaObject { bool OnDrag(View v, DragEvent e); }

		public class DragShadowBuilder : Java.Lang.Object
		{
			public DragShadowBuilder(View view) { View = view; }
			public View View { get; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class GenericMotionEventArgs : EventArgs
		{
			public GenericMotionEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class DragEventArgs : EventArgs
		{
			public DragEventArgs(bool handled, DragEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public DragEvent Event { get; }
		}
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public virtual void AddView(View child)
		{
			// Android throws an IllegalStateException with a longer message here. It also requests
			// a layout and gives the child default layout parameters, which this stub does not.
			if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent.");
			children.Add(child);
			child.Parent = this;
		}

		public virtual void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }
		public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }

		public override T FindViewById<T>(int id) => base.FindViewById<T>(id) ?? children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

		/// <summary>Children fill the group.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// Every child gets the group's full size. Android's ViewGroup leaves OnLayout
			// abstract, and layouts such as FrameLayout place each child by its measured size,
			// margins and gravity.
			foreach (var child in children.ToList())
				child.Layout(0, 0, r - l, b - t);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		LayoutInflater(Context context) { this.context = context; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		/// <summary>Builds the views of a layout file: each element becomes the view class it names,
		/// android:id and android:text are applied, children are added to their group.</summary>
		public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			XDocument xml;
			using (var stream = Resources.Open(resource, "layout"))
				xml = XDocument.Load(stream);
			var view = Create(xml.Root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		View Create(XElement element)
		{
			var name = element.Name.LocalName;
			var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract
				&& (name.Contains('.') ? string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase) : t.Name == name && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views")))
				?? throw new InflateException("Binary XML: Error inflating class " + name);
			var view = (View)Activator.CreateInstance(type, context);
			// Only android:id and android:text are read, and the text is used literally, so a
			// reference such as one to a string resource is not resolved. Android applies every
			// attribute. Unlike Android, a root that is not attached never supplies layout
			// parameters.
			var id = (string)element.Attribute(android + "id");
			if (id != null)
				view.Id = context.Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", context.PackageName);
			if (view is Android.Widget.TextView text && element.Attribute(android + "text") is XAttribute t)
				text.Text = t.Value;
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Create(child));
			return view;
		}
	}

	public class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string message) : base(message) { }
	}

	public abstract class Window : Java.Lang.Object
	{
		public abstract View DecorView { get; }
		public virtual WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		/// <summary>-1: the user's preference; else 0 to 1.</summary>
		public float ScreenBrightness { get; set; } = -1;
	}

	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener listener;
		MotionEvent down, last;

		public GestureDetector(IOnGestureListener listener) { this.listener = listener; }

		/// <summary>Down, then scrolls for each move; a release without a move is a single tap.</summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			// This stub has no touch slop and no timers. Any Move counts as a scroll, and no long
			// press, show press, fling or double tap is reported. OnSingleTapConfirmed runs as
			// soon as the finger is lifted and its result replaces OnSingleTapUp's. Android waits
			// out the double-tap timeout first.
			switch (e.Action)
			{
				case MotionEventActions.Down:
					down = last = e;
					return listener.OnDown(e);
				case MotionEventActions.Move when down != null:
					var scrolled = listener.OnScroll(down, e, last.RawX - e.RawX, last.RawY - e.RawY);
					last = e;
					return scrolled;
				case MotionEventActions.Up when down != null:
					var moved = last != down;
					down = null;
					if (moved) return false;
					var tapped = listener.OnSingleTapUp(e);
					return (listener as IOnDoubleTapListener)?.OnSingleTapConfirmed(e) ?? tapped;
			}
			return false;
		}

		public interface IOnGestureListener : IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public interface IOnDoubleTapListener : IJavaObject
		{
			bool OnDoubleTap(MotionEvent e);
			bool OnDoubleTapEvent(MotionEvent e);
			bool OnSingleTapConfirmed(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
			public virtual bool OnDoubleTap(MotionEvent e) => false;
			public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
			public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
		}
	}

	/// <summary>Pinches need two pointers; the single-pointer events here never make one.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }
		public bool OnTouchEvent(MotionEvent e) => false;
		public float ScaleFactor => 1;
		public float CurrentSpan => 0;
		public float PreviousSpan => 0;

		public interface IOnScaleGestureListener : IJavaObject
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector) => false;
			public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
			public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
		}
	}
}

namespace Android.Views.Accessibility
{
	public enum FeedbackFlags { AllMask = -1, Spoken = 1 }

	/// <summary>No screen reader runs on the device.</summary>
	public class AccessibilityManager : Java.Lang.Object
	{
		public bool IsEnabled => false;
		public bool IsTouchExplorationEnabled => false;
		public IList<Android.AccessibilityServices.AccessibilityServiceInfo> InstalledAccessibilityServiceList { get; } = new List<Android.AccessibilityServices.AccessibilityServiceInfo>();
		public IList<Android.AccessibilityServices.AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(FeedbackFlags feedbackTypeFlags) => new List<Android.AccessibilityServices.AccessibilityServiceInfo>();
	}
}

namespace Android.AccessibilityServices
{
	public class AccessibilityServiceInfo : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags { None = 0 }

	/// <summary>The on-screen keyboard: shown while the host types into a field.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsAcceptingText { get; set; }

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			var wasShown = IsAcceptingText;
			IsAcceptingText = false;
			return wasShown;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength { Short = 0, Long = 1 }
	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

	public class TextView : View
	{
		Drawable[] compound = new Drawable[4];

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public string Text { get; set; } = "";
		public Color TextColor { get; private set; } = Color.Black;
		public float TextSize { get; private set; } = 14 * 2.625f;
		public GravityFlags Gravity { get; set; }
		public Android.Text.InputTypes InputType { get; set; }
		public ColorStateList BackgroundTintList { get; set; }
		public int TextCursorDrawable { get; private set; }
		public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();

		public void SetTextColor(Color color) => TextColor = color;
		public void SetTextSize(ComplexUnitType unit, float size) => Paint.TextSize = TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
		public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();
		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => compound = new[] { left, top, right, bottom };
		public void SetSelectAllOnFocus(bool selectAllOnFocus) { }
		public void SetShadowLayer(float radius, float dx, float dy, Color color) { }
		public void SetTextCursorDrawable(int drawable) => TextCursorDrawable = drawable;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }
		public bool Checked { get; set; }
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Drawable ThumbDrawable { get; set; } = new ColorDrawable(Color.White);
		public Drawable TrackDrawable { get; set; } = new ColorDrawable(Color.Gray);
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public Drawable Drawable { get; set; }
		public int MaxWidth { get; private set; } = int.MaxValue;
		public int MaxHeight { get; private set; } = int.MaxValue;
		public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
		public void SetImageResource(int resId) => Drawable = resId == 0 ? null : new ResourceDrawable(resId);
		public void SetMaxWidth(int maxWidth) => MaxWidth = maxWidth;
		public void SetMaxHeight(int maxHeight) => MaxHeight = maxHeight;
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public virtual bool Indeterminate { get; set; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public GravityFlags Gravity { get; set; }
		}
	}

	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public Orientation Orientation { get; set; }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}

	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context) { }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		/// <summary>A long press on the item shown by view.</summary>
		public bool PerformItemLongClick(View view, int position, long id)
		{
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, args);
			return ItemLongClick != null && args.Handled;
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		IOnScrollListener scrollListener;
		protected AbsListView(Context context) : base(context) { }

		/// <summary>
		/// The listener is stored but never called here. Android reports scrolls and scroll-state
		/// changes to it.
		/// </summary>
		public void SetOnScrollListener(IOnScrollListener l) => scrollListener = l;

		/// <summary>The position of the item the view (or a view inside it) shows; -1 when none.</summary>
		public int GetPositionForView(View view)
		{
			for (var v = view; v != null; v = v.Parent as View)
				if (v.Parent == this)
					for (int i = 0; i < ChildCount; i++)
						if (GetChildAt(i) == v) return i;
			return -1;
		}

		public interface IOnScrollListener : IJavaObject
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
	}

	/// <summary>A grid of the views its adapter makes, one child per item (none is left out for being
	/// off screen), made again when the adapter's data changes.</summary>
	public class GridView : AbsListView
	{
		BaseAdapter adapter;

		public GridView(Context context) : base(context) { }

		public int NumColumns { get; private set; } = 1;
		public void SetNumColumns(int numColumns) => NumColumns = numColumns;

		public BaseAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter != null) adapter.DataSetChanged -= Populate;
				adapter = value;
				if (adapter != null) adapter.DataSetChanged += Populate;
				Populate(this, EventArgs.Empty);
			}
		}

		void Populate(object sender, EventArgs e)
		{
			var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
			RemoveAllViews();
			for (int i = 0; i < (adapter?.Count ?? 0); i++)
				AddView(adapter.GetView(i, i < old.Count ? old[i] : null, this));
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public event EventHandler DataSetChanged;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
	}

	public class Toast : Java.Lang.Object
	{
		static readonly List<string> shown = new List<string>();
		readonly string text;
		Toast(string text) { this.text = text; }
		/// <summary>Texts of the toasts shown, oldest first.</summary>
		public static IReadOnlyList<string> Shown { get { lock (shown) return shown.ToList(); } }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public virtual void Show() { lock (shown) shown.Add(text); }
	}

	/// <summary>What a widget's views are told, kept as the (view id, method, value) actions Android
	/// records for the home screen to apply.</summary>
	public class RemoteViews : Java.Lang.Object
	{
		readonly List<(int viewId, string method, object value)> actions = new List<(int, string, object)>();

		public RemoteViews(string packageName, int layoutId) { Package = packageName; LayoutId = layoutId; }

		public string Package { get; }
		public int LayoutId { get; }
		public IReadOnlyList<(int viewId, string method, object value)> Actions => actions;

		/// <summary>The last value given to the view through the method; null when none.</summary>
		public object Get(int viewId, string method) => actions.LastOrDefault(a => a.viewId == viewId && a.method == method).value;
		/// <summary>The views added to a group since it was last emptied.</summary>
		public IReadOnlyList<RemoteViews> Children(int viewId)
			=> actions.Skip(actions.FindLastIndex(a => a.viewId == viewId && a.method == "removeAllViews") + 1)
				.Where(a => a.viewId == viewId && a.method == "addView").Select(a => (RemoteViews)a.value).ToList();

		/// <summary>These views with the actions of the update applied after their own.</summary>
		internal RemoteViews Reapplied(RemoteViews update)
		{
			var views = new RemoteViews(Package, LayoutId);
			views.actions.AddRange(actions.Concat(update.actions));
			return views;
		}

		void Add(int viewId, string method, object value) => actions.Add((viewId, method, value));
		public void SetTextViewText(int viewId, string text) => Add(viewId, "setText", text);
		public void SetTextColor(int viewId, Color color) => Add(viewId, "setTextColor", (int)color);
		public void SetViewVisibility(int viewId, ViewStates visibility) => Add(viewId, "setVisibility", visibility);
		public void SetInt(int viewId, string methodName, int value) => Add(viewId, methodName, value);
		public void SetImageViewResource(int viewId, int srcId) => Add(viewId, "setImageResource", srcId);
		public void SetViewPadding(int viewId, int left, int top, int right, int bottom) => Add(viewId, "setPadding", new[] { left, top, right, bottom });
		public void SetOnClickPendingIntent(int viewId, Android.App.PendingIntent pendingIntent) => Add(viewId, "setOnClickPendingIntent", pendingIntent);
		public void SetOnClickFillInIntent(int viewId, Intent fillInIntent) => Add(viewId, "setOnClickFillInIntent", fillInIntent);
		public void SetPendingIntentTemplate(int viewId, Android.App.PendingIntent pendingIntentTemplate) => Add(viewId, "setPendingIntentTemplate", pendingIntentTemplate);
		public void SetRemoteAdapter(int viewId, Intent intent) => Add(viewId, "setRemoteAdapter", intent);
		public void SetScrollPosition(int viewId, int position) => Add(viewId, "smoothScrollToPosition", position);
		public void AddView(int viewId, RemoteViews nestedView) => Add(viewId, "addView", nestedView);
		public void RemoveAllViews(int viewId) => Add(viewId, "removeAllViews", null);
	}

	public abstract class RemoteViewsService : Android.App.Service
	{
		/// <summary>
		/// Always null here. Android's RemoteViewsService returns a binder that serves the factory
		/// from OnGetViewFactory.
		/// </summary>
		public override IBinder OnBind(Intent intent) => null;
		public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);

		public interface IRemoteViewsFactory : IJavaObject
		{
			int Count { get; }
			bool HasStableIds { get; }
			RemoteViews LoadingView { get; }
			int ViewTypeCount { get; }
			long GetItemId(int position);
			RemoteViews GetViewAt(int position);
			void OnCreate();
			void OnDataSetChanged();
			void OnDestroy();
		}
	}
}

namespace Android.Webkit
{
	using Android.Widget;

	public enum CacheModes { Default = -1, NoCache = 2 }

	public interface IValueCallback : IJavaObject
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public abstract class WebSettings : Java.Lang.Object
	{
		public abstract bool AllowContentAccess { get; set; }
		public abstract bool AllowFileAccess { get; set; }
		public abstract CacheModes CacheMode { get; set; }
		public abstract void SetAppCacheEnabled(bool flag);
		public abstract void SetSupportMultipleWindows(bool support);
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	/// <summary>A web view with no engine: it keeps the address it is given and runs no script.</summary>
	public class WebView : AbsoluteLayout
	{
		public WebView(Context context) : base(context) { }

		public virtual WebSettings Settings { get; } = new PlainSettings();
		public WebViewClient Client { get; private set; }
		public string Url { get; private set; }

		public virtual void SetWebViewClient(WebViewClient client) => Client = client;
		public virtual void ClearCache(bool includeDiskFiles) { }

		/// <summary>A link followed in the page: the client may take it over, else it loads here.</summary>
		public virtual void LoadUrl(string url)
		{
			if (Client?.ShouldOverrideUrlLoading(this, url) != true)
				Url = url;
		}

		/// <summary>Without a script engine every script evaluates to JavaScript's null.</summary>
		public virtual void EvaluateJavascript(string script, IValueCallback resultCallback)
			=> Looper.MainLooper.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String("null")));

		sealed class PlainSettings : WebSettings
		{
			public override bool AllowContentAccess { get; set; } = true;
			public override bool AllowFileAccess { get; set; } = true;
			public override CacheModes CacheMode { get; set; } = CacheModes.Default;
			public bool AppCacheEnabled { get; private set; }
			public bool SupportMultipleWindows { get; private set; }
			public override void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;
			public override void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
		}
	}

	/// <summary>No page ever loads, so no cookie or web storage is ever kept.</summary>
	public class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get; } = new CookieManager();
		public void Flush() { }
		public void RemoveAllCookie() { }
		public void RemoveSessionCookie() { }
		/// <summary>
		/// The callback gets a Java String "false". Android passes a Boolean that tells whether any
		/// cookie was removed.
		/// </summary>
		public void RemoveSessionCookies(IValueCallback callback) => callback?.OnReceiveValue(new Java.Lang.String("false"));
	}

	public class WebStorage : Java.Lang.Object
	{
		public static WebStorage Instance { get; } = new WebStorage();
		public void DeleteAllData() { }
	}
}
