/*
 * Shows a profile settings web view bound to an OptionsViewModel, which it takes from the Splat
 * locator along with the identity and routing services; each time the page appears it points the
 * view model's Url at the current profile.
 */
using System;
using BraneTec.Common.core.config;
using BraneTec.Common.Renderers;
using BraneTec.Common.ViewModels;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.options
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingsPage
    {
        Services.Identity.IIdentityService IdentityService { get; } = Locator.Current.GetService<Services.Identity.IIdentityService>();
        
        Services.Routing.IRoutingService NavigationService { get; } = Locator.Current.GetService<Services.Routing.IRoutingService>();

        ViewModels.OptionsViewModel ViewModel { get; set; } = Locator.Current.GetService<OptionsViewModel>();

        
        public ApplicationSettingsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // The callback returns false for every certificate it is asked about.
            webView.ShouldTrustUnknownCertificate = (cert) => false;
            // The status code is ignored, so every HttpStatus event navigates to login.
            webView.HttpStatus +=(core.events.HttpStatusEventArgs code) => { NavigationService.NavigateTo("///login"); };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebuilt on each appearance so a changed profile is used; new Uri throws if the
            // joined string is not absolute.
            ViewModel.Url = new UrlWebViewSource() { Url = new Uri(IdentityService.CurrentProfile.ServiceUrls + "/Profile/PersonProfile").AbsoluteUri };
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.Back();

            // Returning true consumes the press, leaving navigation to ViewModel.Back.
            return true;
        }
    }
}
