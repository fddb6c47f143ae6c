/*
 * Sets up the Xamarin.Forms application and picks the first page. Each constructor initializes the
 * DevExpress navigation and collection view controls, registers services and view models with the
 * Splat locator, and installs the shell as the main page. It then records device details and a
 * view date on the identity service, and navigates to the home route, to a route the caller
 * supplies, or to login. InitializeDi must run before Init, because Init reads the services that
 * InitializeDi caches in fields.
 */
using System;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Navigation;
using BraneTec.Common.core.config;
using BraneTec.Common.Services.Data;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels;
using BraneTec.Common.ViewModels.common;
using BraneTec.Common.ViewModels.home;
using BraneTec.Common.ViewModels.person;
using BraneTec.Common.ViewModels.reports;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneTec.Common
{
    public partial class App : Application
    {
        private const string Tag = "App";
        /// <summary>
        /// Both service fields stay null until InitializeDi reads them from the locator, and Init
        /// relies on them being set.
        /// </summary>
        private IIdentityService _identityService;
        private IRoutingService _routingService;

        /// <summary>
        /// Passes a null route and today's date, so an authenticated user lands on the home route.
        /// </summary>
        public App()
        {
            DevExpress.XamarinForms.Navigation.Initializer.Init();
            DevExpress.XamarinForms.CollectionView.Initializer.Init();
            InitializeComponent();

            InitializeDi();

            MainPage = new AppShell();

            Init(null, DateTime.Today);
        }

        /// <summary>
        /// A default newDate is replaced with today inside Init, so callers may pass only a route.
        /// </summary>
        public App(string route, DateTime newDate = default)
        {
            DevExpress.XamarinForms.Navigation.Initializer.Init();
            DevExpress.XamarinForms.CollectionView.Initializer.Init();
            InitializeComponent();


            InitializeDi();

            MainPage = new AppShell();

            Init(route, newDate);
        }

        private void LoginEvent(RegistrationViewModel obj, string arg)
        {
        }

        /// <summary>
        /// The presence of an IIdentityService registration marks the set-up as done. Passing force
        /// replaces the whole locator, which drops every earlier registration. Services are lazy
        /// singletons, so one instance is built on first request. View models use Register, so each
        /// lookup builds a new instance.
        /// </summary>
        private void InitializeDi(bool force = false)
        {
            if (!Locator.CurrentMutable.HasRegistration(typeof(IIdentityService)) || force)
            {
                // The new resolver is installed first, so the registrations that follow go into it
                // rather than the old one.
                Locator.SetLocator(new ModernDependencyResolver());

                Locator.CurrentMutable.RegisterLazySingleton<IRoutingService>(() => new ShellRoutingService());
                Locator.CurrentMutable.RegisterLazySingleton<IDatabaseService>(() => new LocalDb());
                Locator.CurrentMutable.RegisterLazySingleton<IIdentityService>(() => new IdentityServiceStub());


                Locator.CurrentMutable.Register(() => new PinPageViewModel());
                Locator.CurrentMutable.Register(() => new RegistrationViewModel());
                Locator.CurrentMutable.Register(() => new FlyoutHeaderViewModel());
                Locator.CurrentMutable.Register(() => new FrontPageModel());
                Locator.CurrentMutable.Register(() => new DashboardViewModel());
                Locator.CurrentMutable.Register(() => new ScheduleViewModel());
                Locator.CurrentMutable.Register(() => new PersonInformationViewModel());
                Locator.CurrentMutable.Register(() => new DynamicReportViewModel());
                Locator.CurrentMutable.Register(() => new DayViewModel());
                Locator.CurrentMutable.Register(() => new WeekViewModel());
                Locator.CurrentMutable.Register(() => new MonthViewModel());
                Locator.CurrentMutable.Register(() => new GroupScheduleModel());
                Locator.CurrentMutable.Register(() => new OrgstructurePeekerPageModel());
                Locator.CurrentMutable.Register(() => new OrgstructureViewModel());
                Locator.CurrentMutable.Register(() => new HierarchyViewModel());
                Locator.CurrentMutable.Register(() => new EventsDataModel());
                Locator.CurrentMutable.Register(() => new MyReportPageModel());
                Locator.CurrentMutable.Register(() => new MyTimeAbsenceViewModel());
                Locator.CurrentMutable.Register(() => new OrgHourRateSalaryViewModel());
                Locator.CurrentMutable.Register(() => new OptionsViewModel());
            }

            // These fields are refreshed on every call, even when registration is skipped, so
            // OnResume picks up the current locator's instances.
            _routingService = Locator.Current.GetService<IRoutingService>();
            _identityService = Locator.Current.GetService<IIdentityService>();
        }


        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            InitializeDi(false);
        }

        /// <summary>
        /// As async void, Init runs to its first await while the constructor returns, and nothing
        /// can await it. The outer catch discards any exception from the identity service or
        /// navigation, so Init simply stops without rethrowing.
        /// </summary>
        private async void Init(string route = null, DateTime newDate = default)
        {
            try
            {
                // If reading device or display info throws, the fallback below uses an 800 by 1200
                // display with density 2 and empty strings for null text values.
                try
                {
                    _identityService.DeviceInformation = new DeviceInformation
                    {
                        Model = DeviceInfo.Model,
                        Manufacturer = DeviceInfo.Manufacturer,
                        DeviceName = DeviceInfo.Name,
                        OsVersion = DeviceInfo.VersionString,
                        Platform = $"{DeviceInfo.Platform}",
                        Width = DeviceDisplay.MainDisplayInfo.Width,
                        Height = DeviceDisplay.MainDisplayInfo.Height,
                        ScreenDensity = DeviceDisplay.MainDisplayInfo.Density
                    };
                }
                catch (Exception)
                {
                    _identityService.DeviceInformation = new DeviceInformation
                    {
                        Model = DeviceInfo.Model ?? "",
                        Manufacturer = DeviceInfo.Manufacturer ?? "",
                        DeviceName = DeviceInfo.Name ?? "",
                        OsVersion = DeviceInfo.VersionString ?? "",
                        Platform = $"{DeviceInfo.Platform}",
                        Width = 800,
                        Height = 1200,
                        ScreenDensity = 2
                    };
                }

                // default(DateTime) is DateTime.MinValue. For example, App("//x") with no date
                // sets ViewDate to today.
                if (newDate.Equals(default(DateTime))) newDate = DateTime.Today;
                _identityService.ViewDate = newDate;

                // Navigation is marshalled to the main thread. With a null route the user goes to
                // home with route=0. Otherwise Shell.Current.GoToAsync takes the given route
                // directly, bypassing the routing service. The return skips the login navigation.
                if (_identityService.IsAuthenticated)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (route == null)
                        {
                            await _routingService.NavigateTo("//main/home?route=0");
                        }
                        else
                        {
                            await Shell.Current.GoToAsync(route);
                        }
                    });
                    return;
                }

                // An unauthenticated user is sent to the login route through the routing service.
                await Device.InvokeOnMainThreadAsync(async () => { await _routingService.NavigateTo("///login"); });
            }
            catch (Exception)
            {
            }
        }
    }
}
