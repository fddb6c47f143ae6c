/*
 * Holds the bindable state for a person information page: background and text colours, a web
 * source and a busy flag. When offline, the constructor redirects to the login route without
 * awaiting the navigation.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Routing;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.Color;
using Splat;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.person
{
    public class PersonInformationViewModel : BaseViewModel
    {
        UrlWebViewSource _url;
        bool _isIndicatorEnabled;
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();


        public PersonInformationViewModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
        }

        public Color MainBackgroundColor
        {
            get { return this._mainBackgroundColor; }
            set { SetProperty(ref this._mainBackgroundColor, value); }
        }
        public Color MainTextColor
        {
            get { return this._mainTextColor; }
            set { SetProperty(ref this._mainTextColor, value); }
        }

        public UrlWebViewSource Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Sources are ignored while IsIndicatorEnabled is true; this setter leaves the
                // flag unchanged, so the indicator is controlled only from outside it.
                if (IsIndicatorEnabled)
                {
                    return;
                }
                SetProperty(ref _url, value);
            }
        }

        /// <summary>
        /// Acts as the gate for Url: while it is true, newly assigned sources are discarded.
        /// </summary>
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
