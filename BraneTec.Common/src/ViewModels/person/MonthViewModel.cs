/*
 * Builds the address of the server's month page for a web view from the profile's service address,
 * the user's time zone, the view date and the profile's selected person. The constructor sets
 * ViewDate from the identity service, so the first URL is built and IsIndicatorEnabled turned on
 * during construction, and later ViewDate changes reach Url only after the flag is cleared.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Services.Routing;
using Plugin.Connectivity;
using Splat;
using System;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels.person
{
    public class MonthViewModel : BaseViewModel
    {
        private const string Tag = nameof(MonthViewModel);

        private UrlWebViewSource _url;
        private string _selectedDate;
        private bool _isHoliday;
        private string _holidayName;
        private DateTime _viewDate;
        private bool _isIndicatorEnabled;

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public MonthViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }

            ViewDate = IdentityService.ViewDate;
            // The caption uses the same day, full month name and year form as the group schedule
            // page.
            SelectedDate = $"{IdentityService.ViewDate:d MMMM yyyy}";
        }

        public UrlWebViewSource Url
        {
            get => _url;
            set
            {
                // Only the first address is taken while the flag stays on, because taking one
                // turns the flag on.
                if (IsIndicatorEnabled) return;

                IsIndicatorEnabled = true;
                SetProperty(ref _url, value);
            }
        }

        public bool IsHoliday
        {
            get => _isHoliday;
            set => SetProperty(ref _isHoliday, value);
        }

        public string HolidayName
        {
            get => _holidayName;
            set => SetProperty(ref _holidayName, value);
        }

        public string SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }

        public Guid SelectedPerson { get; set; }

        public DateTime ViewDate
        {
            get => _viewDate;
            set
            {
                SetProperty(ref _viewDate, value);

                var url = new Uri($"{IdentityService.CurrentProfile.ServiceUrls}/Person/Month")
                    .AddQuery("timezone", IdentityService.UserIdentity.PersonIdentity.time_zone_code ?? "")
                    .AddQuery("date", $"{_viewDate:yyyy-MM-dd}");

                var sp = IdentityService.CurrentProfile.SelectedPerson;
                // The person comes from the profile, not from SelectedPerson; when it is the
                // default value the parameter is omitted and SelectedPerson keeps its earlier
                // value.
                if (!sp.Equals(default))
                {
                    SelectedPerson = sp;
                    url = url.AddQuery("selectedPerson", $"{sp}");
                }

                Url = new UrlWebViewSource
                {
                    Url = url.AbsoluteUri
                };
            }
        }

        public bool IsIndicatorEnabled
        {
            get => _isIndicatorEnabled;
            set => SetProperty(ref _isIndicatorEnabled, value);
        }
    }
}
