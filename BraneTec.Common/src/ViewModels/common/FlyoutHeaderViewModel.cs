/*
 * Holds the bindable values for the flyout header: a web source, a token, and the person and
 * organisation text. Each setter raises change notifications through SetProperty. When the device
 * reports no connection, construction sends the user to the login route.
 */
using BraneTec.Common.Services.Routing;
using Splat;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.common
{
    public class FlyoutHeaderViewModel : BaseViewModel
    {
        UrlWebViewSource _url;
        string _personInfo;
        string _orgInfo;
        string _token;
        /// <summary>
        /// Resolved from the Splat locator as the instance is created; if no IRoutingService is
        /// registered, this is null and the offline redirect in the constructor throws.
        /// </summary>
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        public FlyoutHeaderViewModel()
        {
            // The navigation is started but not awaited, so construction finishes and the instance
            // is returned even while offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
        }

        public UrlWebViewSource Url
        {
            get
            {
                return this._url;
            }
            set
            {
                this.SetProperty<UrlWebViewSource>(ref this._url, value, "Url");
            }
        }
        public string ViewToken
        {
            get
            {
                return _token;
            }
            set
            {
                SetProperty(ref _token, value);
            }
        }
        public string PersonInfo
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
    }
}
