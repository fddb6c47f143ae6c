/*
 * Detects vertical swipes on the web view and reports them to the element without consuming any
 * touch.
 */
using Android.Views;
using Android.Runtime;
using BraneTec.Common.Renderers;
namespace WFMScheduleManager.Droid.Renderers
{
    public partial class AppWebViewRenderer 
    {
        private class AppWebOnTouchListener : Java.Lang.Object , Android.Views.View.IOnTouchListener
        {
            float oldYValue;
            float newYValue;
            AppWebView appWebView;

            public AppWebOnTouchListener(AppWebView webView)
            {
                appWebView = webView;
            }

            /// <summary>
            /// The Y position at Down is compared with the Y position at Up, and a move of more
            /// than 25 pixels either way counts as a swipe. For example, Down at 100 and Up at 140
            /// gives 40 and calls OnSwipeVertical, while 100 to 120 gives 20 and does nothing.
            /// </summary>
            public bool OnTouch(View v, MotionEvent e)
            {
                if (e.Action == MotionEventActions.Down)
                {
                    oldYValue = e.GetY(0);
                }
                if (e.Action == MotionEventActions.Up)
                {
                    newYValue = e.GetY();
                    float swipeValue = newYValue - oldYValue;
                    if (swipeValue > 25)
                        appWebView.OnSwipeVertical();
                    if (swipeValue < -25)
                        appWebView.OnSwipeVertical();
                }
                // Returning false leaves every event to the WebView, so scrolling and taps keep
                // working.
                return false;
            }
        }
    }
}
