/*
 * Drives a web view that shows a week page for a date. Setting ViewDate updates the display text,
 * then builds the address from the profile's service URL with the user's time zone, the date and,
 * when set, a selected person, and assigns it to Url. The constructor seeds the date from
 * IdentityService.ViewDate, so the first address is built during construction.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Routing;
using Splat;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.person
{
    class WeekViewModel : BaseViewModel
    {
        const string Tag = "WeekViewModel";
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        UrlWebViewSource _url;
        string _selectedDate;
        bool _isHoliday;
        string _holidayName;
        DateTime _viewDate;

        public WeekViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
            // Order matters: ViewDate sets SelectedDate to month and day only, and the next line
            // replaces it with the day, full month name and year; SelectedPerson is still an empty
            // Guid here, so the first address has no selectedPerson parameter.
            ViewDate = IdentityService.ViewDate;
            SelectedDate = String.Format("{0:d MMMM yyyy}", IdentityService.ViewDate);
        }

        public UrlWebViewSource Url
        {
            get
            {
                return _url;
            }
            set
            {
                // After the first source is accepted the flag stays on, so later ViewDate changes
                // still update SelectedDate but their addresses are dropped until
                // IsIndicatorEnabled is cleared.
                if (IsIndicatorEnabled)
                {
                    return;
                }
                IsIndicatorEnabled = true;
                SetProperty(ref _url, value);
            }
        }

        public bool IsHoliday
        {
            get { return _isHoliday; }
            set { SetProperty(ref _isHoliday, value); }
        }

        public string HolidayName
        {
            get { return _holidayName; }
            set
            {
                SetProperty(ref _holidayName, value);
            }
        }

        public string SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                SetProperty(ref _selectedDate, value);
            }
        }

        public DateTime ViewDate
        {
            get { return _viewDate; }
            set
            {
                SetProperty(ref _viewDate, value);
                SelectedDate = string.Format("{0:M}", value);

                // A null time_zone_code is sent as an empty timezone value.
                Uri uri = (new Uri(IdentityService.CurrentProfile.ServiceUrls + "/Person/Week"))
                    .AddQuery("timezone", IdentityService.UserIdentity.PersonIdentity.time_zone_code ?? "");
                uri = uri.AddQuery("date", String.Format("{0:yyyy-MM-dd}", _viewDate));

                // An empty Guid means no person is selected, so the parameter is left out.
                if (!SelectedPerson.Equals(new Guid()))
                {
                    uri = uri.AddQuery("selectedPerson", String.Format("{0}", SelectedPerson));
                }

                Url = new UrlWebViewSource { Url = uri.AbsoluteUri };
            }
        }

        public Guid SelectedPerson
        {
            get;
            set;
        }

        bool _isIndicatorEnabled;
        public bool IsIndicatorEnabled
        {
            get
            {
                return _isIndicatorEnabled;
            }
            set { SetProperty(ref _isIndicatorEnabled, value); }
        }
    }
}
