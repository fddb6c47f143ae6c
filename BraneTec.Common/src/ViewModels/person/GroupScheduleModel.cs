/*
 * Builds the address of the server's group schedule page for a web view and holds the fields of a
 * shift details panel. Assigning ViewDate composes the URL from the profile's service address, the
 * user's time zone, the date, the selected person and the chosen teams, then passes it to Url,
 * which accepts it only while IsIndicatorEnabled is false and turns that flag on. The constructor
 * only fills the date caption and the view sizes, so Url stays null until ViewDate is set. Setting
 * PersonDay copies its category and formatted times into the panel's strings.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Routing;
using Plugin.Connectivity;
using Splat;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels.person
{
    /// <summary>
    /// The group schedule of the chosen teams and the shift details panel below it
    /// </summary>
    public class GroupScheduleModel : BaseViewModel
    {
        private const string Tag = nameof(GroupScheduleModel);

        private UrlWebViewSource _url;
        private string _selectedDate;
        private bool _isHoliday;
        private string _holidayName;
        private DateTime _viewDate;
        private bool _isIndicatorEnabled;
        private double _defaultDetailsViewHeight;
        private double _defaultDetailsViewWidth;
        private bool _isDetailViewExpanded;
        private string _shiftCategoryDescription;
        private string _shiftStartTime;
        private string _shiftEndTime;
        private PersonDayTemplate _personDay;

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public GroupScheduleModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }

            // The caption uses the day without padding, the full month name and the four-digit
            // year, in the current culture.
            SelectedDate = $"{IdentityService.ViewDate:d MMMM yyyy}";

            // the screen in device-independent units; the details panel is an eighth of its height when closed
            DefaultWebViewWidth = Width / ScreenDensity;
            // Example: a display 2340 pixels high at density 3 gives 780 units, and the closed
            // details panel is then 97.5 units high.
            DefaultWebViewHeight = DeviceDisplay.MainDisplayInfo.Height / ScreenDensity;
            DefaultDetailsViewWidth = DefaultWebViewWidth;
            DefaultDetailsViewHeight = DefaultWebViewHeight / 8;
        }

        public UrlWebViewSource Url
        {
            get => _url;
            set
            {
                // While the flag is on, new addresses are dropped, so a ViewDate change reloads
                // the page only once the flag has been set back to false.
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
                // The URL is rebuilt and offered to Url even when the date is unchanged.
                SetProperty(ref _viewDate, value);

                var url = new Uri($"{IdentityService.CurrentProfile.ServiceUrls}/Person/GroupSchedule")
                    .AddQuery("timezone", IdentityService.UserIdentity.PersonIdentity.time_zone_code ?? "")
                    .AddQuery("date", $"{_viewDate:yyyy-MM-dd}");

                // An empty Guid means no person, and the parameter is left out.
                if (!SelectedPerson.Equals(default(Guid)))
                {
                    url = url.AddQuery("selectedPerson", $"{SelectedPerson}");
                }

                // the teams come from either tree, so the tree type goes with them
                var teams = IdentityService.Teams;
                if (teams?.Groups != null && teams.Groups.Count > 0)
                {
                    // Group ids are joined with commas and the tree type goes as its integer
                    // value; with no teams neither parameter is added.
                    url = url.AddQuery("teams", string.Join(",", teams.Groups))
                        .AddQuery("treeType", $"{(int)teams.TreeType}");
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

        public double DefaultWebViewHeight { get; }

        public double DefaultWebViewWidth { get; }

        public double DefaultDetailsViewHeight
        {
            get => _defaultDetailsViewHeight;
            set => SetProperty(ref _defaultDetailsViewHeight, value);
        }

        public double DefaultDetailsViewWidth
        {
            get => _defaultDetailsViewWidth;
            set => SetProperty(ref _defaultDetailsViewWidth, value);
        }

        public bool IsDetailViewExpanded
        {
            get => _isDetailViewExpanded;
            set => SetProperty(ref _isDetailViewExpanded, value);
        }

        public string ShiftCategoryDescription
        {
            get => _shiftCategoryDescription;
            set => SetProperty(ref _shiftCategoryDescription, value);
        }

        public string ShiftStartTime
        {
            get => _shiftStartTime;
            set => SetProperty(ref _shiftStartTime, value);
        }

        public string ShiftEndTime
        {
            get => _shiftEndTime;
            set => SetProperty(ref _shiftEndTime, value);
        }

        public PersonDayTemplate PersonDay
        {
            get => _personDay;
            set
            {
                SetProperty(ref _personDay, value);
                // With a null day the description becomes null and both times become empty
                // strings, since a null formats to nothing in interpolation; otherwise the times
                // read like 08:30.
                ShiftCategoryDescription = value?.ShiftCategoryDescription;
                ShiftStartTime = $"{value?.ShiftStartTime:HH:mm}";
                ShiftEndTime = $"{value?.ShiftEndTime:HH:mm}";
            }
        }
    }
}
