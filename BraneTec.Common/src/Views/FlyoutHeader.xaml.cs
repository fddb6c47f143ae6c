/*
 * Fills a flyout header from the signed-in identity, with services and view model resolved through
 * the Splat locator and the view model used as binding context. A "PersonInfo" message from
 * PinPageViewModel refreshes the name, organization and avatar on the main thread, while any HTTP
 * status raised by the web view sends the user to login.
 */
using System;
using BraneTec.Common.core.events;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels;
using BraneTec.Common.ViewModels.common;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutHeader
    {
        private const string Tag = "FlyoutHeader";
        private IIdentityService IdentityService { get; set; } = Locator.Current.GetService<IIdentityService>();
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        private FlyoutHeaderViewModel ViewModel { get; set; } = Locator.Current.GetService<FlyoutHeaderViewModel>();
        
        public FlyoutHeader()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // Returns false for every unknown certificate, so none is accepted.
            webView.ShouldTrustUnknownCertificate = (cert) => { return false; };
            webView.HttpStatus += HttpStatusEvent;
            MessagingCenter.Subscribe<PinPageViewModel, PersonInfo>(this, "PersonInfo", PersonInfoEvent);
        }

        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            // The status code is not inspected, so every event leads to login.
            NavigationService.NavigateTo("///login");
        }

        private void PersonInfoEvent(PinPageViewModel sender, PersonInfo info)
        {
            try
            {
                Device.InvokeOnMainThreadAsync(() =>
                {
                    // Reads the identity service rather than the message payload, joining last,
                    // first and middle name with single spaces.
                    ViewModel.PersonInfo = IdentityService?.PersonInfo.last_name+" "+IdentityService?.PersonInfo.first_name+" "+IdentityService?.PersonInfo.middle_name;
                    ViewModel.OrgInfo = IdentityService?.PersonInfo.org_name ?? "";
                    // The avatar address is the profile's ServiceUrls value with "/Person/Avatar"
                    // appended.
                    var uri = new Uri(IdentityService.CurrentProfile.ServiceUrls +  "/Person/Avatar");
                    
                    
                    ViewModel.Url = new UrlWebViewSource()
                    {
                        Url = uri.AbsoluteUri,
                    };
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
