/*
 * Code-behind of the PIN page: it binds to a PinPageViewModel from Splat's locator and, each time
 * it appears, sets the status bar colour, locks the device to portrait and asks the view model to
 * draw its controls. FinishPin is static, so handlers attach to the type rather than to one page
 * and stay attached until removed; OnFinishPin raises it.
 */
using System;
using BraneTec.Common.core.platform;
using BraneTec.Common.ViewModels;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Splat;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinPage : ContentPage
    {
        PinPageViewModel ViewModel { get; set; } = Locator.Current.GetService<PinPageViewModel>();

        internal static event Action<PinPageViewModel, string> FinishPin;

        internal static void OnFinishPin(PinPageViewModel viewModel, string info) => FinishPin?.Invoke(viewModel, info);
        
        public PinPage()
        {
            InitializeComponent();
            this.BindingContext = ViewModel;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page cannot be left that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<BraneTec.Common.core.platform.IPlatformNotifier>().SetStatusBarColor(ViewModel.IdentityService.StatusBarColor);
            DependencyService.Get<IPlatformNotifier>().SetDeviceOrientation(true);
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            ViewModel.DrawControls();
        }

        protected override void OnDisappearing()
        {
            DependencyService.Get<IPlatformNotifier>().SetDeviceOrientation(true);
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
        }
    }
}
