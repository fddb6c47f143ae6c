/*
 * Gives RennovanEntry the same coloring as the editor renderer: gray text when disabled, the
 * element's color otherwise, and no native background. The colors are applied when the control is
 * created and on every IsEnabled change.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WFMScheduleManager.Droid.Renderers;
using BraneTec.Common.Renderers;

[assembly: ExportRenderer (typeof (RennovanEntry), typeof (RennovanEntryRenderer))]

namespace WFMScheduleManager.Droid.Renderers
{
	internal class RennovanEntryRenderer : EntryRenderer
	{
        public RennovanEntryRenderer(Context context) : base (context)
        {
           
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> args)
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
			// ToAndroid falls back to black when TextColor is Default, and IsEnabled being false
			// overrides any TextColor with gray.
			Control.SetTextColor(Element.IsEnabled ? Element.TextColor.ToAndroid(Xamarin.Forms.Color.Black) : Android.Graphics.Color.Gray);
			Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
		}
    
	}
}
