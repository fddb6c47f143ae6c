/*
 * Code-behind for a report page that hosts a web view and reacts to callbacks from its content.
 * The constructor binds the page to a view model taken from the service locator and registers two
 * string callbacks on the web view: one updates the shared view date and the holiday header, and
 * the other turns a JSON route description into a Shell navigation. OnAppearing and CleanHeader
 * copy the shared view date back into the header. An HTTP status event from the web view sends the
 * user to login.
 */
using System;
using System.Globalization;
using BraneTec.Common.core.events;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels.person;
using Newtonsoft.Json;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyReportPage : ContentPage
    {
        private const string Tag = nameof(MyReportPage);

        private bool IsLoading { get; set; }

        private int DaysPicked { get; set; }

        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        private MyReportPageModel ViewModel { get; set; } = Locator.Current.GetService<MyReportPageModel>();
        
        public MyReportPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            // Rejects every certificate the web view reports as unknown.
            webView.ShouldTrustUnknownCertificate = _ => false;
            webView.HttpStatus += HttpStatusEvent;
            // The first callback receives a pipe-separated date string and the second a JSON route
            // description.
            webView.RegisterChangeAction1(GetSelectedDate);
            webView.RegisterChangeAction2(GetSelectedRoute);

            CleanHeader();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            IdentityService.SaveUserProfile();

            // Copies the shared date into the view model only when it differs, so the page follows
            // a date chosen on another page.
            if (!ViewModel.ViewDate.Equals(IdentityService.ViewDate))
            {
                ViewModel.ViewDate = IdentityService.ViewDate;
            }
            CleanHeader();
        }
        
        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            // Reacts to any reported status, whatever its code.
            NavigationService.NavigateTo("///login");
        }

        private void GetSelectedDate(string dateInfo)
        {
            try
            {
                // Expects exactly three fields, such as "yyyy-MM-dd|name|x". Any other count is
                // ignored, and the third field is never read.
                var data = dateInfo.Split('|');

                if (data.Length != 3)
                {
                    return;
                }

                // If the date is malformed, ParseExact throws, the catch below handles it, and the
                // header keeps its previous values.
                IdentityService.ViewDate = DateTime.ParseExact(data[0], @"yyyy-MM-dd", CultureInfo.InvariantCulture);

                ViewModel.SelectedDate = $"{IdentityService.ViewDate:d MMMM yyyy}";

                // The literal text "undefined", as JavaScript produces for a missing value, counts
                // as no holiday, like an empty field.
                if (!string.IsNullOrEmpty(data[1]) && !"undefined".Equals(data[1]))
                {
                    ViewModel.HolidayName = data[1];
                    ViewModel.IsHoliday = true;
                }
                else
                {
                    ViewModel.HolidayName = string.Empty;
                    ViewModel.IsHoliday = false;
                }
            }
            catch (Exception ex)
            {
            }
        }
        
        private async void GetSelectedRoute(string route)
        {
            try
            {
                // Runs on the UI thread because it changes bound view-model state and navigates.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var model = JsonConvert.DeserializeObject<RouteInfo>(route);

                    if (model == null)
                    {
                        return;
                    }

                    // Stores the route on the identity service before navigating, so the target
                    // page can read it.
                    ViewModel.IdentityService.RouteInfo = model;
                    // This is the fallback for a ControlSet that is not recognised, and for
                    // "Options".
                    var path = "///main/home";

                    switch (model.ControlSet)
                    {
                        case "TabView":
                            path = $"///{model.ApplicationRoute}";
                            break;
                        case "ApplicationView":
                            // The four home views map to subroute 0 to 3 under route=1. For
                            // example, "main/home/week" becomes "///main/home?route=1&subroute=1".
                            switch (model.ApplicationRoute)
                            {
                                case "main/home/day":
                                    path = "///main/home?route=1&subroute=0";
                                    break;

                                case "main/home/week":
                                    path = "///main/home?route=1&subroute=1";
                                    break;

                                case "main/home/month":
                                    path = "///main/home?route=1&subroute=2";
                                    break;

                                case "main/home/group_schedule":
                                    path = "///main/home?route=1&subroute=3";
                                    break;

                                case "main/home/my_report":
                                    path = "//main/home/my_report";
                                    break;

                                default:
                                    path = $"///{model.ApplicationRoute}";
                                    break;
                            }

                            break;
                        case "DynamicReport":
                            path = $"///{model.ApplicationRoute}";
                            break;
                        case "Options":
                            // Opens the flyout, and the navigation below still runs with the
                            // default home path.
                            Shell.Current.FlyoutIsPresented = true;
                            break;
                    }
                    await NavigationService.NavigateTo(path);
                });
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Shows the current view date with no holiday. Holiday details from an earlier visit are
        /// cleared until the web content reports them again.
        /// </summary>
        private void CleanHeader()
        {
            ViewModel.SelectedDate = $"{IdentityService.ViewDate:d MMMM yyyy}";
            ViewModel.HolidayName = string.Empty;
            ViewModel.IsHoliday = false;
        }

        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            // Hides the loading indicator once the web page has loaded.
            IsLoading = false;
            ViewModel.IsIndicatorEnabled = false;

            if (DaysPicked.Equals(0))
            {
                return;
            }

            DaysPicked = 0;
        }

        private async void GoToFrontView_OnTapped(object sender, EventArgs e)
        {
            try
            {
                // Goes to the home page with route=0, unlike the route=1 links used for the
                // calendar views.
                await NavigationService.NavigateTo("//main/home?route=0");
            }
            catch (Exception)
            {
            }
        }
    }
}
