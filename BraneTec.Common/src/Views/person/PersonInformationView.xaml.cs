/*
 * Code-behind for a Xamarin page that shows person information in a web view, with its services
 * resolved from the Splat locator. The constructor binds the view model, rejects unknown
 * certificates and sends any reported HTTP status to login. PageAppearing starts a load and raises
 * the indicator flag, which the page-finished handler clears.
 */
using BraneTec.Common.core.events;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using System;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonInformationView
    {
        private IRoutingService NavigationService { get; } = Splat.Locator.Current.GetService<IRoutingService>();
        private IIdentityService IdentityService { get; } = Splat.Locator.Current.GetService<IIdentityService>();
        private ViewModels.person.PersonInformationViewModel ViewModel { get; } = Splat.Locator.Current.GetService<ViewModels.person.PersonInformationViewModel>();

        public PersonInformationView()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            // Returns false for every certificate, so none is trusted this way.
            webView.ShouldTrustUnknownCertificate = (cert) =>
            {
                return false;
            };

            webView.HttpStatus += HttpStatusEvent;
        }

        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            // The status code is never read; every raised event leads here.
            NavigationService.NavigateTo("///login");
        }

        public void PageAppearing()
        {
            // The indicator flag doubles as a guard: until the page finishes, repeated appearances
            // don't restart the load.
            if (ViewModel.IsIndicatorEnabled)
                 return;
            // Plain string concatenation; the Uri constructor throws if the result is not an
            // absolute URI.
            Uri myUri = new Uri(IdentityService.CurrentProfile.ServiceUrls + "/Person/PersonInfo");
            ViewModel.Url = new UrlWebViewSource { Url = myUri.AbsoluteUri };
            ViewModel.IsIndicatorEnabled = true;
        }
        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            // Clearing the flag lets the next PageAppearing call reload the page.
            ViewModel.IsIndicatorEnabled = false;
        }
    }
}
