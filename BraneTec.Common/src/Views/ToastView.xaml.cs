/*
 * Shows four-second toasts on the current Shell page. Callers choose the colours in one of three
 * ways: a colour per severity, a hex pair they pass in, or the identity service's main colours for
 * the update notice. The public methods only pick the background and text hex colours. They then
 * hand off to one of two private builders, which set the font, compute Android padding from the
 * screen width and call DisplayToastAsync. The screen width and the identity service are captured
 * when an instance is created.
 */
using BraneTec.Common.core.config;
using BraneTec.Common.Services.Identity;
using Splat;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToastView : ContentView
    {
        internal IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        /// <summary>
        /// Each read constructs a fresh view, so InitializeComponent runs and the display metrics
        /// are read again; no instance is shared.
        /// </summary>
        public static ToastView Instance => new ToastView();
        public ToastView()
        {
            InitializeComponent();
            // Pixels divided by density give device-independent units, e.g. 1080 / 2.625 gives
            // about 411.4.
            ViewWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        }
        double ViewWidth { get; }

        public void ShowToast(string message, ToastType type = ToastType.Success)
        {
            // Only null is rejected; an empty message still shows a toast.
            if (message == null) return;
            // This default stays when the type matches none of the cases below.
            string backColor = "#000";
            switch (type)
            {
                case ToastType.Success:
                    backColor = "#399723";
                    break;
                case ToastType.Warning:
                    backColor = "#c4a708";
                    break;
                case ToastType.Error:
                    backColor = "#ad171b";
                    break;
            }
            ShowMessage(message, backColor, "#fff");
        }

        public void ShowUpdateInfo()
        {
            const string newVersionMessage = "Доступна новая версия";
            ShowSnackBarMessage(newVersionMessage, IdentityService.MainBackgroundColor.ToHex(), IdentityService.MainTextColor.ToHex());
        }

        public void ShowToast(string message, string backColor, string textColor = "#fff") =>
            ShowMessage(message, backColor, textColor);

        /// <summary>
        /// As async void, it returns to callers before the toast finishes, and they cannot await it
        /// or catch its failures.
        /// </summary>
        private async void ShowMessage(string message, string backColor, string textColor = "#fff")
        {
            double width = 400;
            long fontSize = 16;

            // A zero display width falls back to 400.
            if (ViewWidth > 0) width = ViewWidth;

            // Subtracts about half the font size per character: width 400 and a 10-character
            // message give 400 - 10*16/2 = 320.
            var padLeft = width - (message.Length * fontSize / 2);

            // The computed left padding applies on Android only; other platforms get zero padding.
            var messageOptions = new MessageOptions
            {
                Message = message,
                Foreground = Color.FromHex(textColor),
                Font = Font.SystemFontOfSize(fontSize),
                Padding = (DeviceInfo.Platform == DevicePlatform.Android) ? new Thickness(padLeft, 20) : new Thickness(0),
            };

            // Android gets rounded top corners only; other platforms get a radius of 10 on every
            // corner.
            var toastOptions = new ToastOptions
            {
                MessageOptions = messageOptions,
                CornerRadius = (DeviceInfo.Platform == DevicePlatform.Android) ? new Thickness(40, 40, 0, 0) : new Thickness(10),
                BackgroundColor = Color.FromHex(backColor),
                Duration = TimeSpan.FromSeconds(4)
            };
            await Shell.Current.DisplayToastAsync(toastOptions);
        }
        /// <summary>
        /// Builds the same options as ShowMessage, step for step; ShowUpdateInfo is its only
        /// caller.
        /// </summary>
        private async void ShowSnackBarMessage(string message, string backColor, string textColor = "#fff")
        {
            double width = 400;
            long fontSize = 16;

            if (ViewWidth > 0) width = ViewWidth;

            var padLeft = width - (message.Length * fontSize / 2);

            var messageOptions = new MessageOptions
            {
                Message = message,
                Foreground = Color.FromHex(textColor),
                Font = Font.SystemFontOfSize(fontSize),
                Padding = (DeviceInfo.Platform == DevicePlatform.Android) ? new Thickness(padLeft, 20) : new Thickness(0),
            };

            var toastOptions = new ToastOptions
            {
                MessageOptions = messageOptions,
                CornerRadius = (DeviceInfo.Platform == DevicePlatform.Android) ? new Thickness(40, 40, 0, 0) : new Thickness(10),
                BackgroundColor = Color.FromHex(backColor),
                Duration = TimeSpan.FromSeconds(4)
            };
            await Shell.Current.DisplayToastAsync(toastOptions);
        }
    }
}
