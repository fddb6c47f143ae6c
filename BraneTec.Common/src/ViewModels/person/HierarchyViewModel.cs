/*
 * Builds the address of the server's hierarchy page for a web view from the profile's service
 * address, the view date and, when the chosen teams come from the hierarchy tree, their ids. Url
 * accepts a new source only while IsIndicatorEnabled is false and then turns the flag on, so later
 * dates are ignored until the flag is cleared.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Routing;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Splat;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.person
{
    public class HierarchyViewModel : BaseViewModel
    {
        DateTime _viewDate;
        UrlWebViewSource _url;
        bool _isIndicatorEnabled;
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();


        public HierarchyViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
        }


        public DateTime ViewDate
        {
            get { return _viewDate; }
            set
            {
                // The constructor sets no date, so Url is null until ViewDate is first assigned.
                SetProperty(ref _viewDate, value);

                Uri uri = (new Uri(IdentityService.CurrentProfile.ServiceUrls + "/Person/Hierarchy"))
                    .AddQuery("date", String.Format("{0:yyyy-MM-dd}", _viewDate));

                SelectedTeams selectedTeams = IdentityService.Teams;
                // Teams chosen from any other tree type are left out, and unlike the other
                // schedule pages no tree type or time zone is sent.
                if (selectedTeams != null && selectedTeams.TreeType == TreeType.Hierarchy)
                {
                    List<Guid> groups = selectedTeams.Groups;
                    if (groups != null && groups.Count > 0)
                    {
                        uri = uri.AddQuery("teams", String.Join(",", IdentityService.Teams.Groups));
                    }
                }

                Url = new UrlWebViewSource { Url = uri.AbsoluteUri };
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
                if (IsIndicatorEnabled)
                {
                    return;
                }
                IsIndicatorEnabled = true;
                SetProperty(ref _url, value);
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
    }
}
