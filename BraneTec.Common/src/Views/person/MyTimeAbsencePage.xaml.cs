/*
 * Shows absence information in a web view bound to MyTimeAbsenceViewModel and lets the user move
 * through dates by swiping. A left swipe asks the view model to shift the date by 3, a right swipe
 * by -3. While a page is loading, further swipes are not passed on; finishing the page clears that
 * state. Any HTTP status event from the web view sends the user to the login route. Each
 * appearance stores this page's route on the user profile and saves it.
 */
using System;
using BraneTec.Common.core.events;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels.person;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTimeAbsencePage : ContentPage
    {
        private const string Tag = "MyTimeAbsencePage";

        /// <summary>
        /// Set on the first swipe and cleared only in WebView_OnPageFinished, so at most one
        /// SwipeDate call runs per page load.
        /// </summary>
        private bool IsLoading { get; set; }
        private int DaysPicked { get; set; }

        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        private MyTimeAbsenceViewModel ViewModel { get; set; } = Locator.Current.GetService<MyTimeAbsenceViewModel>();

        public MyTimeAbsencePage()

        {
            InitializeComponent();

            BindingContext = ViewModel;

            // Returns false for every certificate passed to it.
            webView.ShouldTrustUnknownCertificate = (ICertificate cert) => false;
            webView.HttpStatus += HttpStatusEvent;
        }
        
        /// <summary>
        /// The status code is not read, so any raised status leads to login.
        /// </summary>
        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            NavigationService.NavigateTo("///login");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            IdentityService.CurrentProfile.LastView = "///main/home/absence";
            // Saved each time the page appears, not only on the first appearance.
            await IdentityService.SaveUserProfile();
        }

        private void Browser_SwipeLeft(object sender, EventArgs e)
        {
            if (!IsLoading)
            {
                IsLoading = true;
                ViewModel.SwipeDate(3);
            }
            else
            {
                // Swipes made during loading only adjust this counter, which
                // WebView_OnPageFinished sets back to zero.
                DaysPicked--;
            }
        }

        private void Browser_SwipeRight(object sender, EventArgs e)
        {
            if (!IsLoading)
            {
                IsLoading = true;
                ViewModel.SwipeDate(-3);
            }
            else
            {
                DaysPicked++;
            }
        }

        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            IsLoading = false;
            ViewModel.IsIndicatorEnabled = false;
            if (!DaysPicked.Equals(0)) DaysPicked = 0;
        }

        private void SwipeGestureRecognizer_OnSwiped(object sender, SwipedEventArgs e)
        {
            // Up and down swipes match no case and are ignored.
            switch (e.Direction)
            {
                case SwipeDirection.Left:
                    Browser_SwipeLeft(sender, e);
                    break;
                case SwipeDirection.Right:
                    Browser_SwipeRight(sender, e);
                    break;
            }
        }
    }
}
