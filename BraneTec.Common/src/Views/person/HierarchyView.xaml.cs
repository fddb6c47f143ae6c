/*
 * Shows team selection inside a web view and saves the chosen teams to the user's profile. The
 * constructor makes the view model the binding context and wires the web view's callbacks. JSON
 * arriving through the change callback is stored on the identity service and saved. Any HTTP
 * status event sends the user to the login route. When a page finishes loading, the loading
 * indicator is hidden.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTec.Common.core.events;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels.person;

using Splat;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HierarchyView
    {
        const string Tag = "HierarchyView";

        private OrgstructurePeekerPageModel ParentViewModel { get; } = Locator.Current.GetService<OrgstructurePeekerPageModel>();
        private HierarchyViewModel ViewModel { get; set; } = Locator.Current.GetService<HierarchyViewModel>();

        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();


        /// <summary>
        /// Инициализация
        /// </summary>
        public HierarchyView()
        {
            InitializeComponent();
            
            BindingContext = ViewModel;
            // The callback returns false for every certificate, so the web view refuses
            // certificates the platform does not already trust.
            webView.ShouldTrustUnknownCertificate = cert => {
                return false;
            };
            webView.HttpStatus+= this.HttpStatusEvent;
            webView.RegisterChangeAction1(GetSelectedValues);
        }

        void HttpStatusEvent(HttpStatusEventArgs code)
        {
           
            // The status code is never inspected, so every HttpStatus event from the web view
            // navigates to the absolute login route.
            NavigationService.NavigateTo(@"///login");
        }

        public void PageAppearing()
        {
            // The view date is copied each time the page appears, not only once at construction.
            ViewModel.ViewDate = IdentityService.ViewDate;
        }
        
        
        private async void GetSelectedValues(string info)
        {
            try
            {
                // Deserializing and saving run through the Xamarin.Forms main-thread dispatcher,
                // and any exception thrown there is caught below.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.SelectedTeams>(info);
                    if (model == null) return;

                    // An empty selection leaves both the stored teams and the saved profile
                    // unchanged.
                    if (model.Groups.Count > 0)
                    {
                        IdentityService.Teams = model;
                        await IdentityService.SaveUserProfile();
                    }
                });
            }
            catch (Exception)
            {
            }

        }
        
        void WebView_OnPageFinished(System.Object sender, System.EventArgs e)
        {
            ViewModel.IsIndicatorEnabled = false;
        }
    }
}
