// Stand-in for Android.Views (Xamarin.Android): views with touch listeners, touch events, and the activity's window flags and bar colours.
using System;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private IOnTouchListener _touchListener;

        public View(Android.Content.Context context = null)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }

        public Android.Graphics.Color BackgroundColor { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void SetOnTouchListener(IOnTouchListener listener) => _touchListener = listener;

        /// <summary>The listener sees the event first; returns whether it consumed it.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => _touchListener?.OnTouch(this, e) ?? false;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    /// <summary>One pointer's touch at (x, y) in pixels.</summary>
    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x, _y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public static MotionEvent Obtain(MotionEventActions action, float x, float y) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;

        public float GetY(int pointerIndex) => pointerIndex == 0 ? _y : throw new ArgumentOutOfRangeException(nameof(pointerIndex));
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800
    }

    /// <summary>The activity's window: its flags, bar colours and whether the title (action) bar shows.</summary>
    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public Android.Graphics.Color? StatusBarColor { get; private set; }
        public Android.Graphics.Color? NavigationBarColor { get; private set; }
        public Android.Graphics.Color? TitleColor { get; private set; }
        public bool TitleBarVisible { get; set; } = true;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        /// <summary>
        /// Only records the colour; on Android it shows only when the window draws the system bar
        /// backgrounds and the status bar is not translucent.
        /// </summary>
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;

        /// <summary>
        /// Likewise only records the colour, which Android applies only when the window draws the
        /// system bar backgrounds.
        /// </summary>
        public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;

        public void SetTitleColor(Android.Graphics.Color color) => TitleColor = color;
    }
}
