/*
 * A page that lets the user switch between two views of the team structure. The view model,
 * identity service and routing service come from the Splat service locator. The view model is the
 * binding context and raises the tab-change event. Both that event and OnAppearing go through
 * SelectTab, which calls PageAppearing on the child view for the chosen tab.
 */
using System;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using Splat;
using BraneTec.Common.ViewModels.person;
using BraneTec.Common.core.events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrgstructurePeekerPage : ContentPage
    {
        private OrgstructurePeekerPageModel ViewModel { get; } = Locator.Current.GetService<OrgstructurePeekerPageModel>();

        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        private String Tag = "OrgstructurePeekerPage";

        public OrgstructurePeekerPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
            ViewModel.SelectedTabIndex += TabChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // A tree type of Orgstructure selects tab 0; any other type selects tab 1, which then
            // refreshes hierView.
            orgSelector.SelectedItemIndex = IdentityService.Teams.TreeType != TreeType.Orgstructure ? 1 : 0;

            SelectTab(orgSelector.SelectedItemIndex);
        }


        protected override bool OnBackButtonPressed()
        {
            ViewModel.Back();
            // Returning true marks the press as handled, so the default page pop is skipped and
            // navigation is left to ViewModel.Back.
            return true;
        }

        private void GoToGroupView_OnTapped(object sender, EventArgs e)
        {
            ViewModel.Back();
        }

        private async void SelectTeam_OnTapped(object sender, EventArgs e)
        {
            // The flag is set before the navigation starts.
            IdentityService.SelectedTeamsChanged = true;
            await NavigationService.NavigateTo("//main/home?route=1&subroute=3");
        }

        private void TabChanged(object sender, TabChangedEventArgs selection)
        {
            SelectTab(selection.Index);
        }

        private void SelectTab(int selection)
        {
            // Indexes other than 0 and 1 do nothing, and the null-conditional calls skip a child
            // view that is null.
            switch (selection)
            {
                case 0:
                    orgView?.PageAppearing();
                    break;
                case 1:
                    hierView?.PageAppearing();
                    break;
            }
        }
    }
}
