/*
 * Shows a web page for choosing organisation teams and stores the chosen teams in the user's
 * identity profile. The view model and services come from the Splat locator when fields
 * initialise, and the view model becomes the binding context. The page sends selections back as
 * JSON through a registered callback. That JSON is deserialised on the main thread and saved only
 * when it holds at least one group. Any HTTP status event from the web view sends the user to the
 * login route.
 */
#pragma warning disable XFS001 // Constructors of Xamarin.Forms.View derived classes are being strictly checked

using System;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels.person;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrgstructureView
    {
        #region ME
        
        /// <summary>
        /// Hides an inherited Tag with this view's own name.
        /// </summary>
        private new const string Tag = "OrgstructureView";

        private bool IsLoading { get; set; }
        
        private OrgstructurePeekerPageModel ParentViewModel { get; } =
            Splat.Locator.Current.GetService<OrgstructurePeekerPageModel>();

        private OrgstructureViewModel ViewModel { get; set; } = Splat.Locator.Current.GetService<OrgstructureViewModel>();

        private IIdentityService IdentityService { get; } = Splat.Locator.Current.GetService<IIdentityService>();

        #endregion

        #region ME

        private IRoutingService NavigationService { get; } = Splat.Locator.Current.GetService<IRoutingService>();

        #endregion

        #region CONSTRUCTOR

        public OrgstructureView()
        {
            InitializeComponent();

            // bind view model
            BindingContext = ViewModel;
            // Certificates the web view cannot validate itself are always refused.
            webView.ShouldTrustUnknownCertificate = cert => false;
            // ПОЛУЧАЕМ ИНФОРМАЦИЮ ИЗ ВЕБВЬЮ 
            webView.HttpStatus += HttpStatusEvent;
            // The callback receives the page's selection as a JSON string.
            webView.RegisterChangeAction1(GetSelectedValues);
        }

        private void HttpStatusEvent(core.events.HttpStatusEventArgs code)
        {
            // The status code is not inspected, so every HttpStatus event leads to login.
            NavigationService.NavigateTo("///login");
        }
        
        #endregion
        
        #region METHODS

        public void PageAppearing()
        {
            ViewModel.ViewDate = IdentityService.ViewDate;
        }

        private async void GetSelectedValues(string info)
        {
            try
            {
                // Awaiting the main-thread work keeps exceptions from deserialising or saving
                // inside the surrounding try.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var selectedTeams = Newtonsoft.Json.JsonConvert.DeserializeObject<SelectedTeams>(info);
                    // The JSON text "null" deserialises to null, so nothing is stored.
                    if (selectedTeams == null) return;
                    // An empty list, as in {"Groups":[]}, leaves the stored teams unchanged.
                    if (selectedTeams.Groups.Count > 0)
                    {
                        IdentityService.Teams = selectedTeams;
                        await IdentityService.SaveUserProfile();
                    }
                });
            }
            catch (Exception)
            {
            }
            
        }
        
        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            // Hides the loading indicator once the page has finished loading.
            ViewModel.IsIndicatorEnabled = false;
        }
        #endregion

    }
}
