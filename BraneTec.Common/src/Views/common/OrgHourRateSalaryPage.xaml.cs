/*
 * A Xamarin.Forms page that shows a web view bound to a view model resolved from Splat. Any HTTP
 * status event from the web view sends the user to the login route. On appearing, the page goes
 * home if no application route is set; otherwise it records that route as the profile's last view,
 * saves the profile and passes the view date to the view model. Left and right swipes step the
 * view model one month forward or back, but only one step runs at a time until the web view
 * reports the page finished.
 */
using System;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using System.Windows.Input;
using BraneTec.Common.Renderers;
using BraneTec.Common.ViewModels.common;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTec.Common.core.events;

namespace BraneTec.Common.Views.common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrgHourRateSalaryPage : ContentPage
    {
        private bool IsLoading { get; set; }

        private int DaysPicked { get; set; }

        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        private OrgHourRateSalaryViewModel ViewModel { get; set; } = Locator.Current.GetService<OrgHourRateSalaryViewModel>();

        public OrgHourRateSalaryPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // The callback returns false for every certificate it is asked about.
            webView.ShouldTrustUnknownCertificate = cert => false;
            webView.HttpStatus += HttpStatusEvent;
            ViewModel.FormTitle = IdentityService.RouteInfo.ApplicationTitle;
        }

        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            // The status code is not checked, so any reported status leads to login.
            NavigationService.NavigateTo("///login");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (string.IsNullOrEmpty(IdentityService.RouteInfo.ApplicationRoute))
            {
                await NavigationService.NavigateTo("///main/home");
                return;
            }
            // Stored in the same "///" absolute form used by the other navigation calls.
            IdentityService.CurrentProfile.LastView = "///" + IdentityService.RouteInfo.ApplicationRoute;
            await IdentityService.SaveUserProfile();
            ViewModel.ViewDate = IdentityService.ViewDate;
        }

        public ICommand GoBack => new Command(async () =>
        {
            await NavigationService.NavigateTo("///main/home");
        });

        private void Browser_SwipeLeft(object sender, EventArgs e)
        {
            if (!IsLoading)
            {
                // Set before the month change so further swipes cannot start another change.
                // WebView_OnPageFinished clears it.
                IsLoading = true;
                ViewModel.SwipeMonth(1);
                return;
            }
            // While a page is loading, a swipe only changes this counter.
            DaysPicked++;
        }

        private void Browser_SwipeRight(object sender, EventArgs e)
        {
            if (!IsLoading)
            {
                IsLoading = true;
                ViewModel.SwipeMonth(-1);
                return;
            }
            DaysPicked--;
        }

        private void SwipeGestureRecognizer_OnSwiped(object sender, SwipedEventArgs e)
        {
            // Up and down swipes are ignored.
            switch (e.Direction)
            {
                case SwipeDirection.Right:
                    Browser_SwipeRight(sender, e);
                    break;
                case SwipeDirection.Left:
                    Browser_SwipeLeft(sender, e);
                    break;
            }
        }

        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            IsLoading = false;
            ViewModel.IsIndicatorEnabled = false;
            if (DaysPicked.Equals(0))
                return;
            // Swipes counted during the load are discarded.
            DaysPicked = 0;
        }
    }
}
