/*
 * Backs a tabbed organisation-structure picker page. Setting SelectedIndex stores the index and
 * raises SelectedTabIndex with it, and ExecuteBack runs Back. Back either returns to the profile's
 * last view or pops the navigation stack, depending on the current Shell route.
 */
using BraneTec.Common.core.events;
using BraneTec.Common.Services.Routing;
using System;
using System.Windows.Input;
using Splat;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels.person
{
    class OrgstructurePeekerPageModel:BaseViewModel
    {
        const string Tag = "OrgstructurePeekerPageModel";
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        public ICommand ExecuteBack { get; set; }
        public event EventHandler<TabChangedEventArgs> SelectedTabIndex;
        public OrgstructurePeekerPageModel()
        {
            ExecuteBack = new Command(Back);
        }
        private int _selectedItemIndex;
        public int SelectedIndex
        {
            get { return _selectedItemIndex; }
            set
            {
                SetProperty(ref _selectedItemIndex, value, "SelectedIndex");
                // The event fires on every set, including when the index did not change.
                SelectedTabIndex?.Invoke(this, new TabChangedEventArgs() { Index = value });
            }
        }

        public async void Back()
        {
            try
            {
                // This is the route of the current Shell section; on "IMPL_home" the page goes to
                // the profile's LastView route, falls back to the home route if that navigation
                // throws, and otherwise pops one page.
                string currentPage = Shell.Current.CurrentItem.CurrentItem.Route;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if ("IMPL_home".Equals(currentPage))
                    {
                        try
                        {
                            await NavigationService.NavigateTo(IdentityService.CurrentProfile.LastView);
                        }
                        catch (Exception)
                        {
                            await NavigationService.NavigateTo("///main/home");
                        }
                    }
                    else
                    {
                        await NavigationService.GoBack();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
