/*
 * Shows a server-hosted dashboard inside a web view and connects it to app navigation. When the
 * view appears, PageAppearing builds the dashboard address from the current profile and the user's
 * time zone and hands it to the view model. The view model's IsIndicatorEnabled flag is shared
 * state: PageAppearing sets it to start a load and skips new loads while it is set, and
 * WebView_OnPageFinished clears it. Once a page finishes, the profile is saved and
 * GetSelectedRoute is registered to turn route messages from the page into Shell navigation. An
 * HTTP status event from the web view sends the user to login.
 */
using Newtonsoft.Json;
using BraneTec.Common.core.events;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels;
using BraneTec.Common.ViewModels.home;
using Splat;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardView : ContentView {
        private const string Tag = "DashboardView";
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private DashboardViewModel ViewModel { get; } = Locator.Current.GetService<DashboardViewModel>();


        /// <summary>
        /// constructor
        /// </summary>
        public DashboardView() {
            this.InitializeComponent();
            this.BindingContext = this.ViewModel;
            // Every certificate the web view cannot verify is rejected.
            webView.ShouldTrustUnknownCertificate = (ICertificate cert) => {
                return false;
            };
            webView.HttpStatus += HttpStatusEvent;
            // A "PersonInfo" message from PinPageViewModel reloads the dashboard through
            // PersonInfoEvent.
            MessagingCenter.Subscribe<PinPageViewModel, PersonInfo>(this, "PersonInfo", PersonInfoEvent);
        }

        /// <summary>
        /// user is logged off
        /// </summary>
        /// <param name="code"></param>
        private void HttpStatusEvent(HttpStatusEventArgs code) {
            // Any status event goes to the login route; the code carried in the arguments is not
            // checked.
            this.NavigationService.NavigateTo("///login");
        }

        /// <summary>
        /// update view
        /// </summary>
        public void PageAppearing() {
            // While a load is in progress the flag is still set, so repeated appearing calls do
            // not restart it.
            if (this.ViewModel.IsIndicatorEnabled) return;
            this.IdentityService.CurrentProfile.LastView = "///main/home";
            var reportDate = DateTime.Today;
            // A null time zone code is sent as an empty timezone parameter rather than being left
            // out.
            var uri = new Uri($"{this.IdentityService.CurrentProfile.ServiceUrls}/Dashboard/Home").AddQuery("timezone", this.IdentityService.UserIdentity.PersonIdentity.time_zone_code ?? "");
            // The report date is today's local date in year-month-day form, so the dashboard is
            // filtered to the current day.
            uri = uri.AddQuery("reportDate", String.Format("{0:yyyy-MM-dd}", reportDate));
            this.ViewModel.Url = new UrlWebViewSource() { Url = uri.AbsoluteUri };
            this.ViewModel.IsIndicatorEnabled = true;
        }

        /// <summary>
        /// a route has been selected
        /// </summary>
        /// <param name="route"></param>
        private async void GetSelectedRoute(string route) {
            try {
                await Device.InvokeOnMainThreadAsync(async () => {
                    // The page sends a JSON route description; if it deserializes to null, nothing
                    // is stored and no navigation happens.
                    RouteInfo info = JsonConvert.DeserializeObject<RouteInfo>(route);
                    if (info == null) {
                        return;
                    }
                    ViewModel.IdentityService.RouteInfo = info;
                    string rt = "///main/home";
                    // Unmatched control sets, and "Options" after it opens the flyout, keep the
                    // default "///main/home" route. For example, ControlSet "ApplicationView" with
                    // ApplicationRoute "main/home/week" gives "///main/home?route=1&subroute=1".
                    switch (info.ControlSet) {
                        case "TabView":
                            rt = $"///{info.ApplicationRoute}";
                            break;
                        case "ApplicationView":
                            switch (info.ApplicationRoute) {
                                case "main/home/day":
                                    rt = "///main/home?route=1&subroute=0";
                                    break;
                                case "main/home/week":
                                    rt = $"///main/home?route=1&subroute=1";
                                    break;
                                case "main/home/month":
                                    rt = $"///main/home?route=1&subroute=2";
                                    break;
                                case "main/home/group_schedule":
                                    rt = $"///main/home?route=1&subroute=3";
                                    break;
                                case "main/home/my_report":
                                    // Only this case builds a route with two leading slashes
                                    // instead of three.
                                    rt = $"//main/home/my_report";
                                    break;
                                default:
                                    rt = $"///{info.ApplicationRoute}";
                                    break;
                            }
                            break;
                        case "DynamicReport":
                            rt = $"///{info.ApplicationRoute}";
                            break;
                        case "Options":
                            Shell.Current.FlyoutIsPresented = true;
                            break;
                    }
                    await this.NavigationService.NavigateTo(rt);
                });
            }
            catch (Exception ) {
                // do nothing
            }
        }

        /// <summary>
        /// when page is finished loading
        /// </summary>
        private void WebView_OnPageFinished(object sender, EventArgs e) {
            // Clearing the flag lets the next PageAppearing call start a new load.
            ViewModel.IsIndicatorEnabled = false;
            Device.InvokeOnMainThreadAsync(async () => {
                // The art image is swapped for the main view only on the first finished load;
                // later loads find it already hidden.
                if (ViewModel.IsArtImageVisible) {
                    ViewModel.IsArtImageVisible = false;
                    ViewModel.IsMainViewVisible = true;
                }

                await this.IdentityService.SaveUserProfile().ConfigureAwait(false);
                // The callback is registered again each time a page finishes loading.
                webView.RegisterChangeAction1(GetSelectedRoute);
            });
        }

        /// <summary>
        /// person data is available
        /// update us
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="info"></param>
        private void PersonInfoEvent(PinPageViewModel sender, PersonInfo info) {
            try {
                // Errors while rebuilding the dashboard address are ignored.
                this.PageAppearing();
            }
            catch (Exception) {
                // do nothing
            }
        }
    }
}
