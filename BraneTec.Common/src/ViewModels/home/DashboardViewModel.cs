/*
 * Supplies the main dashboard with the signed-in person's display name, organisation name, and
 * visibility flags for the main view and the art image. On construction it fills the names from
 * IdentityService, shows the art image and hides the main view. It also subscribes to "PersonInfo"
 * messages from PinPageViewModel, so the names are replaced whenever a new PersonInfo is
 * published.
 */
using BraneTec.Common.core.events;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Routing;
using Splat;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.home
{
    /// <summary>
    /// MAIN DASHBOARD VIEW
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        UrlWebViewSource _url;
        string _personInfo;
        string _orgInfo;
        bool _isIndicatorEnabled;
        bool _isMainViewVisible;
        bool _isArtImageVisible;
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
     
        
        public DashboardViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
            // Registered before the names are filled, so a later message from PinPageViewModel
            // overwrites the values set below.
            MessagingCenter.Subscribe<PinPageViewModel, PersonInfo>(this, "PersonInfo", PersonInfoEvent);
            if (!string.IsNullOrEmpty(this.PersonInfo))
            {
                return;
            }
            // The name is built as last, first and middle joined by single spaces, so A, B, C
            // gives "A B C"; a null middle name leaves a trailing space, and if IdentityService is
            // null every part is null and the result is two spaces.
            this.PersonInfo = ((this.IdentityService?.PersonInfo.last_name + " " + this.IdentityService?.PersonInfo.first_name) + " " + this.IdentityService?.PersonInfo.middle_name);
            // Falls back to empty text when org_name is null or IdentityService is null.
            this.OrgInfo = this.IdentityService?.PersonInfo.org_name ?? "";
            this.IsArtImageVisible = true;
            this.IsMainViewVisible = false;
        }

        public UrlWebViewSource Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Sources arriving while IsIndicatorEnabled is true are dropped; this setter does
                // not raise the flag itself.
                if (IsIndicatorEnabled)
                {
                    return;
                }
                SetProperty(ref _url, value);
            }
        }

        private string PersonInfo
        {
            get
            {
                return this._personInfo;
            }
            set
            {
                this.SetProperty<string>(ref this._personInfo, value, "PersonInfo");
            }
        }
        public string OrgInfo
        {
            get
            {
                return this._orgInfo;
            }
            set
            {
                this.SetProperty<string>(ref this._orgInfo, value, "OrgInfo");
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

        public bool IsMainViewVisible
        {
            get { return this._isMainViewVisible; }
            set { this.SetProperty<bool>(ref this._isMainViewVisible, value, "IsMainViewVisible"); }
        }
        public bool IsArtImageVisible
        {
            get { return this._isArtImageVisible; }
            set { this.SetProperty<bool>(ref this._isArtImageVisible, value, "IsArtImageVisible"); }
        }       

        private void PersonInfoEvent(PinPageViewModel sender, PersonInfo info)
        {
            // Uses the same last, first, middle format as the constructor, taken from the
            // published PersonInfo.
            this.PersonInfo = ((info.last_name + " " + info.first_name) + " " + info.middle_name);
            this.OrgInfo = info.org_name ?? "";
        }
    }
}
