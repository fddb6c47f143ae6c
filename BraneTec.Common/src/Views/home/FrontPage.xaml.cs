/*
 * Maps Shell navigation queries and tab-change events onto four child views of this page. The
 * "route" query sets the selector's tab index, and "subroute" stores a pending sub-tab number and
 * then shows tab 1. SelectView runs on the main thread and calls PageAppearing on the view for the
 * chosen index; only tab 1 receives the pending sub-tab, which is then reset to -1. OnAppearing
 * copies icon colors from the identity service before refreshing the current tab.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using BraneTec.Common.ViewModels.person;

using BraneTec.Common.Services.Data;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.core.events;
using Splat;

namespace BraneTec.Common.Views.home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(TabRoute), "route")]
    [QueryProperty(nameof(SubTabRoute), "subroute")]
    public partial class FrontPage : ContentPage
    {
        private string route;
        private string subroute;
        /// <summary>
        /// Pending sub-tab index for the tab-1 view; -1 means none.
        /// </summary>
        private int _subroute = -1;

        private int frontTab { get; set; }

        private IDatabaseService DatabaseService { get; } = Locator.Current.GetService<IDatabaseService>();
        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();

        private FrontPageModel ViewModel { get; } = Locator.Current.GetService<FrontPageModel>();

        public FrontPage()
        {
            this.BindingContext = ViewModel;
            InitializeComponent();

            // The event counter loads asynchronously, and the constructor does not wait for it.
            Device.InvokeOnMainThreadAsync(async () => ViewModel.SetCounter(await DatabaseService.GetEventCounterAsync()));

            ViewModel.SelectedTabIndex += TabChanged;
        }

        public string TabRoute
        {
            get => this.route;
            set
            {
                // A null value becomes empty, so TryParse fails and the tab stays as it was; for
                // example, "2" selects tab 2.
                this.route = Uri.UnescapeDataString(value ?? string.Empty);
                if (int.TryParse(this.route, out int tabIndex))
                {
                    this.frontTab = tabIndex;

                    this.schSelector.SelectedItemIndex = tabIndex;
                }
            }
        }
        public string SubTabRoute
        {
            get => this.subroute;
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                // For example, "3/home" parses as 3; a non-numeric value leaves both subroute
                // fields unchanged.
                if (int.TryParse(value.Replace("/home", string.Empty), out int subTabIndex))
                {
                    this.subroute = $"{subTabIndex}";
                    this._subroute = subTabIndex;

                    // Shows tab 1 so the stored sub-tab reaches its view.
                    this.SelectView(1);
                }
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            this.ViewModel.DefaultColor = this.IdentityService.IconColor;
            this.ViewModel.SelectedColor = this.IdentityService.SelectedIconColor;
            this.SelectView(this.schSelector.SelectedItemIndex);
        }

        private void TabChanged(object sender, TabChangedEventArgs selection)
        {
            this.SelectView(selection.Index);
        }

        private async void SelectView(int tabIndex = 0)
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                switch (tabIndex)
                {
                    case 0:
                        this.dbView?.PageAppearing();
                        break;
                    case 1:
                        this.shView.PageAppearing(this._subroute);
                        break;
                    case 2:
                        this.evView?.PageAppearing();
                        break;
                    case 3:
                        this.piView?.PageAppearing();
                        break;
                }

                // Cleared after every switch, whichever tab was chosen, so a sub-tab is applied
                // for one selection only.
                this._subroute = -1;
            });
        }
    }
}
