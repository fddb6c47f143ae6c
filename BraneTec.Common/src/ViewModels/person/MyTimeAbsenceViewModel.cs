/*
 * Drives the time and absence page: it builds that page's server address for a web view and offers
 * commands to go home, jump to today, pick teams and move the date. Date moves update the identity
 * service's shared ViewDate first and then copy it here, so other pages reading the service see
 * the same day. The constructor sets a title and the first date, which builds the first URL and
 * turns IsIndicatorEnabled on.
 */
using System;
using System.Windows.Input;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Services.Routing;
using Splat;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.person
{
    public class MyTimeAbsenceViewModel : BaseViewModel
    {
        UrlWebViewSource _url;
        DateTime _viewDate;
        bool _isIndicatorEnabled;
        string _titleText;
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public MyTimeAbsenceViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }

            // A missing route info or an empty application title gives the fixed title.
            TitleText = string.IsNullOrEmpty(IdentityService.RouteInfo?.ApplicationTitle)
                ? "Отсутствия"
                : IdentityService.RouteInfo.ApplicationTitle;
            ViewDate = IdentityService.ViewDate;
        }

        public UrlWebViewSource Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Addresses are dropped while the flag is on, so a moved date reloads the page
                // only after the flag is cleared.
                if (IsIndicatorEnabled)
                {
                    return;
                }
                IsIndicatorEnabled = true;
                SetProperty(ref _url, value);
            }
        }

        public DateTime ViewDate
        {
            get { return _viewDate; }
            set
            {
                SetProperty(ref _viewDate, value);

                var uri = (new Uri(IdentityService.CurrentProfile.ServiceUrls + "/Person/TimeAbsence"))
                    .AddQuery("date", String.Format("{0:yyyy-MM-dd}", _viewDate));

                var teams = IdentityService.Teams;
                if (teams?.Groups != null && teams.Groups.Count > 0)
                {
                    // The teams go with their tree type as an integer; without teams neither
                    // parameter is added, and no time zone is sent.
                    uri = uri.AddQuery("teams", String.Join(",", teams.Groups))
                        .AddQuery("treeType", String.Format("{0}", (int)teams.TreeType));
                }

                Url = new UrlWebViewSource { Url = uri.AbsoluteUri };
            }
        }

        public bool IsIndicatorEnabled
        {
            get
            {
                return _isIndicatorEnabled;
            }
            set
            {
                SetProperty(ref _isIndicatorEnabled, value);
            }
        }

        public string TitleText
        {
            get { return _titleText; }
            set
            {
                SetProperty(ref _titleText, value);
            }
        }

        public ICommand GoBack
        {
            // Each read of a command property returns a new Command.
            get
            {
                return new Command(async () => {
                    await NavigationService.NavigateTo("///main/home");
                });
            }
        }

        public ICommand GoToday
        {
            get
            {
                return new Command(() => {
                    IdentityService.ViewDate = DateTime.Today;
                    ViewDate = IdentityService.ViewDate;
                });
            }
        }

        public ICommand SelectTeam
        {
            get
            {
                return new Command(async () => {
                    await NavigationService.NavigateTo("//main/home/team_peeker");
                });
            }
        }

        /// <summary>
        /// Moves the shared date by the given number of days, three by default; a negative count
        /// goes back, so -3 from the tenth of a month gives the seventh.
        /// </summary>
        public void SwipeDate(int days = 3)
        {
            IdentityService.ViewDate = IdentityService.ViewDate.AddDays(days);
            ViewDate = IdentityService.ViewDate;
        }
    }
}
