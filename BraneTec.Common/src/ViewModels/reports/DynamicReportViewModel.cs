/*
 * Backs a generic report page whose web address is built from the current route's service URL. The
 * constructor redirects to login when offline and reads RouteInfo.ServiceUrlParams. That value
 * decides whether the go-to-today control is shown and by what unit a swipe moves the date.
 * Setting ViewDate rebuilds the report URL and assigns it to Url, which ignores new values while
 * IsIndicatorEnabled is set.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Routing;
using Plugin.Connectivity;
using Splat;
using System;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels.reports
{
    public class DynamicReportViewModel : BaseViewModel
    {
        private UrlWebViewSource _url;
        private string _formTitle;
        private DateTime _viewDate;
        private bool _isNavBarVisible = true;
        private bool _isGoTodayVisible;
        private bool _isIndicatorEnabled;

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        #region ctor
        public DynamicReportViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }

            // Routes without parameters keep the defaults: the go-to-today control stays hidden
            // and SwipeDateTimeUnit keeps the enum's default value.
            if (string.IsNullOrEmpty(IdentityService.RouteInfo.ServiceUrlParams)) return;
           
            // Matching ignores case, so [Month] selects month swipes. Any token not listed leaves
            // go-to-today hidden and the swipe unit unchanged.
            switch (IdentityService.RouteInfo.ServiceUrlParams.ToLower())
            {
                case "[day]":
                    IsGoTodayVisible = true;
                    SwipeDateTimeUnit = SwipeDateTimeUnitType.Day;
                    break;
                case "[month]":
                    IsGoTodayVisible = true;
                    SwipeDateTimeUnit = SwipeDateTimeUnitType.Month;
                    break;
                case "[year]":
                    IsGoTodayVisible = true;
                    SwipeDateTimeUnit = SwipeDateTimeUnitType.Year;
                    break;
                case "[quoter]":
                    IsGoTodayVisible = true;
                    SwipeDateTimeUnit = SwipeDateTimeUnitType.Quoter;
                    break;
                default:
                    break;
            }
        }
        #endregion

        public SwipeDateTimeUnitType SwipeDateTimeUnit { get; set; }

        public UrlWebViewSource Url
        {
            get => _url;
            set
            {
                // New URLs are dropped while a load is flagged; IsIndicatorEnabled has to be reset
                // before another date can load.
                if (IsIndicatorEnabled) return;

                IsIndicatorEnabled = true;
                SetProperty(ref _url, value);
            }
        }

        public string FormTitle
        {
            get => _formTitle;
            set => SetProperty(ref _formTitle, value);
        }

        public bool IsNavBarVisible
        {
            get => _isNavBarVisible;
            set => SetProperty(ref _isNavBarVisible, value);
        }

        public DateTime ViewDate
        {
            get => _viewDate;
            set
            {
                SetProperty(ref _viewDate, value);
                // reportDate is read from IdentityService.ViewDate, not from the value passed to
                // this setter. agentName is always sent, as an empty string when there is no
                // selected person name.
                var url = new Uri($"{IdentityService.CurrentProfile.ServiceUrls}/{IdentityService.RouteInfo.ServiceUrl}")
                    .AddQuery("reportDate", $"{IdentityService.ViewDate:yyyy-MM-dd}")
                    .AddQuery("agentName", IdentityService.CurrentProfile.SelectedPersonName ?? "");

                var sp = IdentityService.CurrentProfile.SelectedPerson;

                // selectedAdAccount is added only when a person is selected and that person has a
                // non-empty account name.
                if (!sp.Equals(default) && !string.IsNullOrEmpty(IdentityService.CurrentProfile.SelectedAdAccount))
                {
                    url = url.AddQuery("selectedAdAccount", IdentityService.CurrentProfile.SelectedAdAccount);
                }

                Url = new UrlWebViewSource
                {
                    Url = url.AbsoluteUri
                };
            }
        }

        public bool IsGoTodayVisible
        {
            get => _isGoTodayVisible; 
            set => SetProperty(ref _isGoTodayVisible, value);
        }

        public bool IsIndicatorEnabled
        {
            get => _isIndicatorEnabled;
            set => SetProperty(ref _isIndicatorEnabled, value);
        }
    }
}
