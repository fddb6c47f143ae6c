/*
 * Android renderer for RennovanEditor that shows disabled editors in gray text and removes the
 * native background. Colors are applied once the native control exists and again on every
 * IsEnabled change.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WFMScheduleManager.Droid.Renderers;
using BraneTec.Common.Renderers;

[assembly: ExportRenderer(typeof(RennovanEditor), typeof(RennovanEditorRenderer))]
namespace WFMScheduleManager.Droid.Renderers
{
    internal class RennovanEditorRenderer : EditorRenderer
    {
        public RennovanEditorRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> args)
        {
            base.OnElementChanged(args);

            if (Control != null)
            {
                SetColors();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(sender, args);

            if (args.PropertyName == "IsEnabled")
                SetColors();
        }

        private void SetColors()
        {
            // Enabled editors use the element's TextColor, or black when it is left at Default;
            // disabled ones are gray whatever TextColor says.
            Control.SetTextColor(Element.IsEnabled ? Element.TextColor.ToAndroid(Xamarin.Forms.Color.Black) : Android.Graphics.Color.Gray);
            // A transparent background color replaces the native EditText background drawable.
            Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

    }
}
