/*
 * A Xamarin.Forms view that keeps a week schedule, shown in a web view, in step with the date and
 * person held by the identity service. The web view sends date picks as JSON to GetSelectedValues,
 * which stores the new date in the identity service, rewrites the header fields on the view model
 * and saves the profile. The page host calls PageAppearing and PageDisAppearing, which subscribe
 * to and unsubscribe from the "EventInfo" message. SyncDate and the swipe handlers copy the
 * service's date back into the view model.
 */
using System;
using BraneTec.Common.ViewModels.person;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using Splat;
using BraneTec.Common.Models;
using Newtonsoft.Json;
using System.Globalization;
using BraneTec.Common.Renderers;
using BraneTec.Common.core.extensions;
using BraneTec.Common.core.events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleWeekView : ContentView
    {
        private const string Tag = "ScheduleWeekView";
        private bool IsEventInfoRefreshSubscribed { get; set; }
        /// <summary>
        /// Resolved from the Splat locator when the view is constructed, and used as the binding
        /// context.
        /// </summary>
        private WeekViewModel ViewModel { get; set; } = Locator.Current.GetService<WeekViewModel>();
        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public ScheduleWeekView()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // The callback answers false for every certificate passed to it.
            webView.ShouldTrustUnknownCertificate = (cert) => false;
            // Any HttpStatus event, whatever its code, sends the app to the login route.
            webView.HttpStatus += HttpStatusEvent;
            webView.RegisterChangeAction1(GetSelectedValues);
            // The constructor subscribes, so the flag starts true and PageAppearing won't
            // subscribe a second time until PageDisAppearing clears it.
            IsEventInfoRefreshSubscribed = true;
            MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
        }

        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            NavigationService.NavigateTo("///login");
        }

        public async void SyncDate()
        {
            if (!IsEventInfoRefreshSubscribed)
            {
                IsEventInfoRefreshSubscribed = true;
                MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);


            }
            // Returns early only when both the date and the person already match; if either
            // differs, both are copied.
            if (ViewModel.ViewDate.Equals(IdentityService.ViewDate))
            {
                if (ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson))
                {
                    return;
                }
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


            // EventInfoRefresh compares against this exact string, so the two must change
            // together.
            IdentityService.CurrentProfile.LastView = "///main/home?route=1&subroute=1";
            if (!ViewModel.ViewDate.Equals(IdentityService.ViewDate) ||
                !ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson))
            {
                ViewModel.SelectedPerson = IdentityService.CurrentProfile.SelectedPerson;
                ViewModel.ViewDate = IdentityService.ViewDate;
            }

            // The profile is saved on every appearing, even when nothing changed.
            await IdentityService.SaveUserProfile();

        }
        public async void PageDisAppearing()
        {
            if (IsEventInfoRefreshSubscribed)
            {
                IsEventInfoRefreshSubscribed = false;
                MessagingCenter.Unsubscribe<App, EventInfo>(this, "EventInfo");

            }

        }
        private async void GetSelectedValues(string info)
        {
            try
            {
                // The work runs on the main thread because it sets bound view model properties.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var data = JsonConvert.DeserializeObject<ScheduleViewJsInfo>(info);
                    if (data == null)
                    {
                        return;
                    }
                    // A missing date or any other format throws, and the empty catch below drops
                    // the pick silently.
                    var date = DateTime.ParseExact(data.SelectedDate,
                        "yyyy-MM-dd",
                        CultureInfo.InvariantCulture);
                    // Picking the current date changes nothing and skips the profile save.
                    if (date.Equals(IdentityService.ViewDate))
                    {
                        return;
                    }

                    // This formats the old date, and the next line overwrites SelectedDate with
                    // the new one; for 2024-03-05 the header reads "5 March 2024", with the month
                    // name in the current culture.
                    CleanHeader();

                    IdentityService.ViewDate = date;
                    ViewModel.SelectedDate = string.Format($"{IdentityService.ViewDate:d MMMM yyyy}");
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

                    // Without DoRefresh only the stored date and the header change;
                    // ViewModel.ViewDate keeps its old value.
                    if (data.DoRefresh)
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        private async void EventInfoRefresh(object sender, EventInfo info)
        {
            try
            {
                // Event messages are ignored unless the profile's last view is this page's route.
                if (!"///main/home?route=1&subroute=1".Equals(IdentityService.CurrentProfile.LastView))
                {
                    return;
                }

                // The offset from DayOfWeekS is subtracted to get the week start. For example, if
                // it gives 2 for Wednesday 2024-03-06, the week runs from 2024-03-04 to
                // 2024-03-10.
                var startWeekDay = info.StartDate.AddDays(-info.StartDate.DayOfWeekS(DayOfWeek.Monday));
                var endWeekDay = startWeekDay.AddDays(6);

                // The view model refreshes only when the stored view date falls inside that
                // seven-day span.
                if (startWeekDay.Date <= IdentityService.ViewDate.Date && endWeekDay.Date >= IdentityService.ViewDate)
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    });
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Resets the header to the stored date with no holiday.
        /// </summary>
        private void CleanHeader()
        {
            ViewModel.SelectedDate = string.Format($"{IdentityService.ViewDate:d MMMM yyyy}");
            ViewModel.HolidayName = string.Empty;
            ViewModel.IsHoliday = false;

        }

        /// <summary>
        /// Hides the loading indicator once the page has loaded.
        /// </summary>
        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            ViewModel.IsIndicatorEnabled = false;
        }

        /// <summary>
        /// Both swipe handlers reassign ViewDate from the identity service on the main thread.
        /// </summary>
        private async void OnSwiped(object sender, SwipedEventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(() => { ViewModel.ViewDate = IdentityService.ViewDate; });


        }

        private async void OnSwipe(object sender, EventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(() => { ViewModel.ViewDate = IdentityService.ViewDate; });
        }
    }
}
