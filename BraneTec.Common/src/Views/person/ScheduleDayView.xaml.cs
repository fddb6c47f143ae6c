/*
 * Code-behind for a per-person day schedule page that hosts a web view and keeps a DayViewModel in
 * step with the identity service's view date and selected person. The web view reports the picked
 * date as JSON through GetSelectedValues, which updates the shared date, the header fields and the
 * saved profile. A MessagingCenter "EventInfo" subscription reloads the day when a matching event
 * arrives. The subscription is made in the constructor, dropped by PageDisAppearing, and made
 * again by SyncDate or PageAppearing. A flag keeps it from being registered twice.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using BraneTec.Common.core.events;
using BraneTec.Common.Models;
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
    public partial class ScheduleDayView
    {
        private const string Tag = "ScheduleDayView";
        /// <summary>
        /// Resolved from the Splat locator when the page is built, and used as the BindingContext.
        /// </summary>
        private DayViewModel ViewModel { get; set; } = Locator.Current.GetService<DayViewModel>();
        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        /// <summary>
        /// True while the "EventInfo" subscription is active, so Subscribe and Unsubscribe are each
        /// called once per cycle.
        /// </summary>
        private bool IsEventInfoRefreshSubscribed { get; set; }

        public ScheduleDayView()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // The callback returns false for every certificate passed to it.
            webView.ShouldTrustUnknownCertificate = cert => false;
            webView.HttpStatus += HttpStatusEvent;
            webView.RegisterChangeAction1(GetSelectedValues);
            IsEventInfoRefreshSubscribed = true;
            MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
        }

        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            // The status code is not inspected, so every status event raised by the web view
            // routes to login.
            NavigationService.NavigateTo("///login");
        }

        public void SyncDate()
        {
            if (!IsEventInfoRefreshSubscribed)
            {
                IsEventInfoRefreshSubscribed = true;
                MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
            }

            // Returns early only when both the date and the person already match; otherwise both
            // are copied from the identity service.
            if (ViewModel.ViewDate.Equals(IdentityService.ViewDate))
            {
                if (ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson)) return;
            }

            ViewModel.SelectedPerson = IdentityService.CurrentProfile.SelectedPerson;
            ViewModel.ViewDate = IdentityService.ViewDate;
        }

        public async void PageAppearing()
        {
            if (!IsEventInfoRefreshSubscribed)
            {
                IsEventInfoRefreshSubscribed = true;
                MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
            }

            // ReSharper disable once StringLiteralTypo
            IdentityService.CurrentProfile.LastView = "///main/home?route=1&subroute=0";
            if (!ViewModel.ViewDate.Equals(IdentityService.ViewDate) || !ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson))
            {
                ViewModel.SelectedPerson = IdentityService.CurrentProfile.SelectedPerson;
                ViewModel.ViewDate = IdentityService.ViewDate;
            }
            await IdentityService.SaveUserProfile();
        }

        public void PageDisAppearing()
        {
            if (!IsEventInfoRefreshSubscribed) return;
            IsEventInfoRefreshSubscribed = false;
            MessagingCenter.Unsubscribe<App, EventInfo>(this, "EventInfo");
        }
        

        /// <summary>
        /// Receives JSON from the web view. Any exception, such as invalid JSON or a date not in
        /// "yyyy-MM-dd" form, is caught and discarded.
        /// </summary>
        private async void GetSelectedValues(string info)
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var data = JsonConvert.DeserializeObject<ScheduleViewJsInfo>(info);
                    if (data == null) return;
                    var dt = DateTime.ParseExact(data.SelectedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // Picking the date already shown changes nothing and saves nothing.
                    if (dt.Equals(IdentityService.ViewDate)) return;
                    // Resets the holiday fields. The date it writes comes from the old ViewDate
                    // and is replaced two lines below.
                    CleanHeader();
                    IdentityService.ViewDate = dt;
                    // "d MMMM yyyy" gives the day without a leading zero, the full month name and
                    // a four-digit year, formatted with the current culture.
                    ViewModel.SelectedDate = string.Format("{0:d MMMM yyyy}", IdentityService.ViewDate);
                    if (!string.IsNullOrEmpty(data.HolidayName))
                    {
                        ViewModel.HolidayName = data.HolidayName;
                        ViewModel.IsHoliday = true;
                    }
                    else
                    {
                        ViewModel.HolidayName = string.Empty;
                        ViewModel.IsHoliday = false;
                    }
                    await IdentityService.SaveUserProfile();

                    // Without DoRefresh only the header changes. The view model's ViewDate stays
                    // behind until SyncDate, PageAppearing, a swipe or an event copies it over.
                    if (data.DoRefresh)
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    }
                });
            }
            catch (Exception ex)
            {
                // ignored
            }
        }
        
        private async void EventInfoRefresh(object sender, EventInfo info)
        {
            try
            {
                if (!"///main/home?route=1&subroute=0".Equals(IdentityService.CurrentProfile.LastView)) return;
                // The start is compared by calendar date only, but the end is compared with the
                // full ViewDate, time included.
                if (info.StartDate.Date <= IdentityService.ViewDate.Date && info.EndDate >= IdentityService.ViewDate) 
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    });
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
        }


        private void CleanHeader()
        {
            ViewModel.SelectedDate = string.Format("{0:d MMMM yyyy}", IdentityService.ViewDate);
            ViewModel.HolidayName = string.Empty;
            ViewModel.IsHoliday = false;
        }

        /// <summary>
        /// Hides the loading indicator once the web page has finished loading.
        /// </summary>
        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            ViewModel.IsIndicatorEnabled = false;
        }

        private async void OnSwiped(object sender, SwipedEventArgs e)
        {
            // Reassigns the view model's ViewDate from the identity service without changing the
            // date itself.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                ViewModel.ViewDate = IdentityService.ViewDate;
            });
        }

        private async void OnSwipe(object sender, EventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                ViewModel.ViewDate = IdentityService.ViewDate;
            });
        }
    }
}
