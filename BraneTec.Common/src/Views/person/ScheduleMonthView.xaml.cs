/*
 * Hosts a web-based month schedule and keeps its view model's date and selected person in step
 * with the identity service. The constructor binds the resolved view model and registers three
 * inputs: HTTP status events, JSON callbacks from the page into GetSelectedValues, and "EventInfo"
 * messages into EventInfoRefresh. The host page calls PageAppearing or SyncDate and
 * PageDisAppearing, which use IsEventInfoRefreshSubscribed to add the message subscription once
 * and drop it on leave. Every refresh path ends by assigning IdentityService.ViewDate to
 * ViewModel.ViewDate.
 */
using Newtonsoft.Json;
using BraneTec.Common.core;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.ViewModels.person;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using Splat;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleMonthView : ContentView
    {
        private const string Tag = "ScheduleMonthView";

        public ScheduleMonthView()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            // Any certificate the web view cannot validate on its own is rejected.
            webView.ShouldTrustUnknownCertificate = cert => false;

            // Any status event, whatever its code, sends the user to the login route.
            webView.HttpStatus += HttpStatusEvent;

            webView.RegisterChangeAction1(GetSelectedValues);

            // The flag is set together with the subscription so that PageAppearing and SyncDate do
            // not subscribe a second time.
            IsEventInfoRefreshSubscribed = true;
            MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
        }

        private void HttpStatusEvent(core.events.HttpStatusEventArgs code)
        {
            NavigationService.NavigateTo("///login");
        }

        private bool IsEventInfoRefreshSubscribed { get; set; }

        /// <summary>
        /// Property initializers run before the constructor body, so ViewModel is already resolved
        /// when it becomes the BindingContext.
        /// </summary>
        private MonthViewModel ViewModel { get; set; } = Locator.Current.GetService<MonthViewModel>();

        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public async void SyncDate()
        {
            if (!IsEventInfoRefreshSubscribed)
            {
                IsEventInfoRefreshSubscribed = true;
                MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
            }

            // When both date and person already match, nothing is reassigned and the view model is
            // left untouched.
            if (ViewModel.ViewDate.Equals(IdentityService.ViewDate) && ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson))
            {
                return;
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

            // EventInfoRefresh compares against this exact route string, so both must stay
            // identical for message refreshes to work.
            IdentityService.CurrentProfile.LastView = "///main/home?route=1&subroute=2"; // store the view

            if (!ViewModel.ViewDate.Equals(IdentityService.ViewDate) || !ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson))
            {
                ViewModel.SelectedPerson = IdentityService.CurrentProfile.SelectedPerson;
                ViewModel.ViewDate = IdentityService.ViewDate;
            }

            // The profile, including the new LastView, is saved on every appearance, even when
            // nothing else changed.
            await IdentityService.SaveUserProfile();
        }

        public async void PageDisAppearing()
        {
            if (IsEventInfoRefreshSubscribed)
            {
                IsEventInfoRefreshSubscribed = false;
                // Resetting the flag lets the next PageAppearing or SyncDate subscribe again.
                MessagingCenter.Unsubscribe<App, EventInfo>(this, "EventInfo");
            }
        }

        private async void GetSelectedValues(string info)
        {
            try
            {
                // The body updates bound view-model properties, so it runs on the main thread;
                // failures inside it surface through the await into the empty catch.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var data = JsonConvert.DeserializeObject<ScheduleViewJsInfo>(info);
                    if (data == null)
                    {
                        return;
                    }

                    // The page must send the date as exactly yyyy-MM-dd; any other form throws and
                    // the whole update is dropped.
                    var selectedDate = DateTime.ParseExact(data.SelectedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    // Picking the date already stored changes nothing and skips the profile save.
                    if (selectedDate.Equals(IdentityService.ViewDate))
                    {
                        return;
                    }

                    // Clears the holiday fields before they are set again from this callback's
                    // data.
                    CleanHeader();

                    IdentityService.ViewDate = selectedDate;

                    ViewModel.SelectedDate = $"{IdentityService.ViewDate:d MMMM yyyy}";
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

                    // Without DoRefresh only the header and stored date change;
                    // ViewModel.ViewDate, and with it the schedule, stays as it was.
                    if (data.DoRefresh)
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        private async void EventInfoRefresh(object sender, EventInfo info)
        {
            try
            {
                // Messages are ignored unless the last stored view is this month view.
                if (!"///main/home?route=1&subroute=2".Equals(IdentityService.CurrentProfile.LastView)) // evaluate the current view
                {
                    return;
                }

                // update the scheduler:
                var firstDayOfMonth = new DateTime(info.StartDate.Year, info.StartDate.Month, 1);
                var firstDateTimeOfTheMonth = firstDayOfMonth;
                // A nonzero result moves the window start back by that many days, e.g. 3 moves it
                // three days before the first of the month.
                if (firstDayOfMonth.DayOfWeekS(DayOfWeek.Monday) != 0)
                {
                    var offset = firstDayOfMonth.DayOfWeekS(DayOfWeek.Monday);
                    firstDateTimeOfTheMonth = firstDateTimeOfTheMonth.AddDays(-offset);
                }

                // Adding the month's length to day 1 gives day 1 of the next month, e.g. 1 + 30
                // days for a 30-day month; that day is included as the end.
                var lastDateTimeOfTheMonth = firstDayOfMonth.AddDays(DateTime.DaysInMonth(firstDayOfMonth.Year, firstDayOfMonth.Month));

                // The view model is refreshed only when the stored view date falls inside the
                // window of the message's month.
                if (firstDateTimeOfTheMonth.Date <= IdentityService.ViewDate.Date && lastDateTimeOfTheMonth.Date >= IdentityService.ViewDate)
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        ViewModel.ViewDate = IdentityService.ViewDate;
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resets the header to the stored date with no holiday shown.
        /// </summary>
        private void CleanHeader()
        {
            ViewModel.SelectedDate = $"{IdentityService.ViewDate:d MMMM yyyy}";
            ViewModel.HolidayName = string.Empty;
            ViewModel.IsHoliday = false;
        }

        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            // Page load finishing hides the busy indicator.
            ViewModel.IsIndicatorEnabled = false;
        }

        /// <summary>
        /// Both swipe handlers reapply the stored date to the view model on the main thread.
        /// </summary>
        private async void OnSwiped(object sender, SwipedEventArgs e)
        {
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
