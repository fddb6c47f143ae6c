/*
 * Backs an options screen that shows a web page through the bindable Url and offers a back
 * command. The constructor gets the routing service from the Splat locator and sets the base
 * colour fields. If the connectivity plugin reports no connection, it sends the user to the login
 * route. Back chooses where to go from the current shell route. The static UpdateUserDetail event
 * lets other code notify its subscribers through OnUpdateUserDetail.
 */
#nullable enable
using BraneTec.Common.core.config;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Views;
using Plugin.Connectivity;
using Splat;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using IRoutingService = BraneTec.Common.Services.Routing.IRoutingService;

namespace BraneTec.Common.ViewModels
{
    internal class OptionsViewModel : BaseViewModel
    {
        private const string Tag = nameof(OptionsViewModel);

        private UrlWebViewSource _url;

        private IRoutingService NavigationService { get; }

        public ICommand ExecuteBack { get; set; }

        /// <summary>
        /// Static, so subscribers hear each raise no matter which instance exists, and handlers
        /// stay attached until they are removed.
        /// </summary>
        public static event Action UpdateUserDetail;

        internal static void OnUpdateUserDetail() => UpdateUserDetail?.Invoke();

        #region Ctor

        public OptionsViewModel()
        {
            NavigationService = Locator.Current.GetService<IRoutingService>();
            _mainBackgroundColor = Color.DodgerBlue;
            _mainTextColor = Color.White;
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }

            ExecuteBack = new Command(Back);
        }

        #endregion

        #region Properties

        public UrlWebViewSource Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The method is async void so it can be handed to Command. On the home route it returns to
        /// the profile's last view; on any other route it goes back one step in the navigation
        /// stack.
        /// </summary>
        public async void Back()
        {
            try
            {

                // The route of the shell's current section is read before switching to the main
                // thread and decides which branch runs below.
                var current = Shell.Current.CurrentItem.CurrentItem.Route;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if ("IMPL_home".Equals(current))
                    {
                        try
                        {
                            // If navigating to LastView throws, the catch falls back to the main
                            // home route instead.
                            await NavigationService.NavigateTo(IdentityService.CurrentProfile.LastView);
                        }
                        catch (Exception ex)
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
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
