/*
 * Hosts a report page whose web view talks back to the app through two registered callbacks. One
 * callback carries a JSON route, which is mapped to a Shell navigation path. The other carries a
 * JSON selected date, which is stored on the identity service and saved to the user profile. The
 * page, its view model and the identity service share the current route and view date. Screen
 * rotation is unlocked while the page is shown and locked to portrait again when it leaves.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using BraneTec.Common.core.events;
using BraneTec.Common.core.platform;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels.reports;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicReport
    {
        private const string Tag = nameof(DynamicReport);

        /// <summary>
        /// These services are resolved once from the Splat locator when the page is created, and
        /// the constructor dereferences them at once.
        /// </summary>
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private DynamicReportViewModel ViewModel { get; set; } = Locator.Current.GetService<DynamicReportViewModel>();

        public DynamicReport()
        {
            InitializeComponent();

            // This is set after InitializeComponent so the XAML bindings resolve against the
            // located view model.
            BindingContext = ViewModel;


            ViewModel.FormTitle = IdentityService.RouteInfo.ApplicationTitle;

            // Server certificates the platform does not already trust are rejected.
            webView.ShouldTrustUnknownCertificate = cert => false;
            // Every HTTP status event sends the user to the login route, whatever code it carries.
            webView.HttpStatus += HttpStatusEvent;
            // The web view calls these actions with JSON strings: the first receives a route and
            // the second the selected values.
            webView.RegisterChangeAction1(GetSelectedRoute);
            webView.RegisterChangeAction2(GetSelectedValues);
        }

        private void HttpStatusEvent(HttpStatusEventArgs code)
        {

            NavigationService.NavigateTo("///login");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Without an application route or service URL the report cannot load, so the user goes
            // back to home before the profile is saved.
            if (string.IsNullOrEmpty(IdentityService.RouteInfo.ApplicationRoute)
                || string.IsNullOrEmpty(IdentityService.RouteInfo.ServiceUrl))
            {
                await NavigationService.NavigateTo("///main/home");
                return;
            }

            await IdentityService.SaveUserProfile();

            // This picks up a date that GetSelectedValues saved without a refresh, so the view
            // model catches up when the page shows again.
            if (IdentityService.ViewDate != ViewModel.ViewDate)
            {
                ViewModel.ViewDate = IdentityService.ViewDate;
            }

            
            // Both calls here are reversed in OnDisappearing.
            CrossDeviceOrientation.Current.UnlockOrientation();
            DependencyService.Get<IPlatformNotifier>().SetDeviceOrientation(false);
        }

        protected override void OnDisappearing()
        {
            DependencyService.Get<IPlatformNotifier>().SetDeviceOrientation(true);
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The status bar colour is applied again on every size allocation, such as after a
            // rotation.
            DependencyService.Get<IPlatformNotifier>().SetStatusBarColor(IdentityService.StatusBarColor);
        }

        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            ViewModel.IsIndicatorEnabled = false;
        }

        private async void GetSelectedRoute(string route)
        {
            try
            {
                // Callbacks may arrive off the UI thread, so the work is marshalled there. Any
                // exception, such as one from malformed JSON, is swallowed and nothing changes.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    RouteInfo rInfo = JsonConvert.DeserializeObject<RouteInfo>(route);
                    if (rInfo == null)
                        return;

                    // The route info is stored before navigating so the target page can read it.
                    ViewModel.IdentityService.RouteInfo = rInfo;
                    string path = "///main/home";
                    // For example, ControlSet "ApplicationView" with route "main/home/week" yields
                    // "///main/home?route=1&subroute=1". An unmatched ControlSet keeps the home
                    // path, and "Options" opens the flyout and then still navigates home.
                    switch (rInfo.ControlSet)
                    {
                        case "TabView":
                            path = "///" + rInfo.ApplicationRoute;
                            break;
                        case "ApplicationView":
                            switch (rInfo.ApplicationRoute)
                            {
                                case "main/home/day":
                                    path = $"///main/home?route=1&subroute=0";
                                    break;
                                case "main/home/week":
                                    path = $"///main/home?route=1&subroute=1";
                                    break;
                                case "main/home/month":
                                    path = $"///main/home?route=1&subroute=2";
                                    break;
                                case "main/home/group_schedule":
                                    path = $"///main/home?route=1&subroute=3";
                                    break;
                                case "main/home/my_report":
                                    path = $"//main/home/my_report";
                                    break;
                                default:
                                    path = $"///{rInfo.ApplicationRoute}";
                                    break;
                            }
                            break;
                        // Tag evaluates to "DynamicReport".
                        case Tag:
                            path = "///" + rInfo.ApplicationRoute;
                            break;
                        case "Options":
                            Shell.Current.FlyoutIsPresented = true;
                            break;
                    }

                    await NavigationService.NavigateTo(path);
                });
            }
            catch (Exception)
            {
                    ;
            }
        }

        private async void GetSelectedValues(string info)
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    ScheduleViewJsInfo data = JsonConvert.DeserializeObject<ScheduleViewJsInfo>(info);
                    if (data == null)
                        return;

                    // ParseExact throws on any other format, and the catch below leaves the stored
                    // date unchanged.
                    var viewDate = DateTime.ParseExact(data.SelectedDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // If the same date is picked again, nothing is saved and no refresh happens.
                    if (viewDate.Equals(IdentityService.ViewDate))
                        return;
                    
                    IdentityService.ViewDate = viewDate;
                    await IdentityService.SaveUserProfile();
                    // Without DoRefresh the new date is saved, but the view model keeps its old
                    // date until the next OnAppearing.
                    if (data.DoRefresh)
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    }
                });
            }
            catch (Exception)
            {
                    ;
            }
        }


    }
}
