/*
 * Drives a web view that shows an hour-rate and salary page for a chosen date. Setting ViewDate
 * builds the page address from the current profile's service URL plus the date, then assigns it to
 * Url. SwipeMonth moves the shared IdentityService view date by whole months and passes it back
 * through ViewDate. Url accepts a new source only while the busy indicator is off, and turns the
 * indicator on when it accepts one.
 */
using System;
using System.Windows.Input;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Services.Routing;
using Splat;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.common
{
    public class OrgHourRateSalaryViewModel : BaseViewModel
    {
        UrlWebViewSource _url;
        DateTime _viewDate;
        bool _isIndicatorEnabled;
        string _formTitle;
        internal IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public OrgHourRateSalaryViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
        }

        public UrlWebViewSource Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Once a source is accepted, later ones are dropped until IsIndicatorEnabled is
                // set back to false; the flag is raised before the new Url is stored and
                // announced.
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

                // The date is sent as a "date" query parameter in yyyy-MM-dd form, and the address
                // is rebuilt on every set, even when the date is unchanged.
                var uri = (new Uri(IdentityService.CurrentProfile.ServiceUrls + "/Person/HourSalaryRate/"))
                    .AddQuery("date", String.Format("{0:yyyy-MM-dd}", _viewDate));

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

        public string FormTitle
        {
            get { return _formTitle; }
            set
            {
                SetProperty(ref _formTitle, value);
            }
        }

        public ICommand GoBack
        {
            get
            {
                // A new Command is created on each read of the property; running it navigates to
                // the home route.
                return new Command(async () => {
                await NavigationService.NavigateTo("///main/home");
            });
            }
        }


        public void SwipeMonth(int months = 1)
        {
            // The shared date is updated first so other views reading it see the shifted month; a
            // negative count moves back, and AddMonths clamps the day, so day 31 plus one month
            // gives day 30 in a 30-day month.
            IdentityService.ViewDate = IdentityService.ViewDate.AddMonths(months);
            ViewDate = IdentityService.ViewDate;
        }
    }
}
