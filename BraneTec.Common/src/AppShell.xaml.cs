/*
 * Hosts the app's Shell flyout: it builds a locked white flyout and registers the fixed routes,
 * then reacts to events raised elsewhere. A login from the PIN page rebuilds the flyout items and
 * the role-based routes from the current user's roles. A finished PIN entry either logs out or
 * goes home, depending on the attempts left. Navigations to an empty location are cancelled and
 * sent to home. Logout and options are exposed as commands that close the flyout before
 * navigating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BraneTec.Common.core.config;
using DevExpress.XamarinForms.Navigation;
using BraneTec.Common.core;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.ViewModels;
using BraneTec.Common.Views;
using BraneTec.Common.Views.home;
using BraneTec.Common.Views.options;
using BraneTec.Common.Views.person;
using Splat;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using ItemTappedEventArgs = DevExpress.XamarinForms.Navigation.ItemHeaderTappedEventArgs;
using MenuItem = Xamarin.Forms.MenuItem;

namespace BraneTec.Common
{
    public partial class AppShell : Shell
    {
        private const string Tag = nameof(AppShell);

        /// <summary>
        /// Resolved from the Splat locator in the constructor; LoginEvent reads UserIdentity and
        /// ApplicationControlSet from it with no null check, so the service must be registered
        /// before the shell is built.
        /// </summary>
        private IIdentityService IdentityService { get; set; }

        public AppShell()
        {
            InitializeComponent();

            BackgroundColor = Color.White;
            FlyoutIsPresented = false;
            FlyoutBehavior = FlyoutBehavior.Locked;

            // The shell is its own binding context, so the XAML can bind to ExecuteLogout and
            // ExecuteOptions.
            BindingContext = this;

            my_time.IsTabStop = false;
            Routing.RegisterRoute("login/registration", typeof(RegistrationPage));
            Routing.RegisterRoute("options", typeof(ApplicationSettingsPage));

            this.IdentityService =  Locator.Current.GetService<IIdentityService>();
            // These are static events, so the handlers reach this shell instance from view models
            // and pages that hold no reference to it.
            PinPageViewModel.ActionLogin += LoginEvent;
            PinPage.FinishPin += PinPageOnFinishPin;
            OptionsViewModel.UpdateUserDetail += () =>
            {
	             // The header object is replaced rather than updated, and the new one is created
	             // inside the RuntimeExecutor.OnPostEntry callback.
	             RuntimeExecutor.OnPostEntry(()=>
	             {
		             FlyoutHeader = new FlyoutHeader();
	             }); 
            };
        }

        private async void PinPageOnFinishPin(PinPageViewModel viewModel, string info)
        {
	        Current.FlyoutIsPresented = false;

			// With AttemptsLeft at 1 or less the user is logged out; with 2 or more the app goes
			// to home.
			if (viewModel.AttemptsLeft <= 1)
			{
				await Logout_Task();
				return;
			} 
				
			await GoToAsync("///main/home");


		}

        private void LoginEvent(PinPageViewModel obj, string arg)
        {
	        // Routes are unregistered first because login can happen more than once, and Shell
	        // rejects a second registration of the same route.
	        Routing.UnRegisterRoute("main/home/my_report");
	        Routing.UnRegisterRoute("day");
	        Routing.UnRegisterRoute("week");
	        Routing.UnRegisterRoute("month");
	        Routing.UnRegisterRoute("group_schedule");
	        Routing.UnRegisterRoute("my_report");
                 
	        // The old items are cleared so a repeated login does not stack a second copy of each
	        // entry.
	        if(my_time.Items.Count>0)
		        my_time.Items.Clear();
                 
	        if(ext_group.Items.Count>0)    
				ext_group.Items.Clear();

	        // d) Мои события
	        if (IdentityService.UserIdentity.CheckEnterpriseAdminRole || IdentityService.UserIdentity.RoleBag.Any(r => r.segment_name.Equals("Res_EmployeePortal")))
	        {
		        // These entries all target the home route and differ only in the subroute query
		        // value, from 0 to 3.
		        my_time.Items.Add(new ShellContent {Route = "home?route=1&subroute=0", FlyoutIcon = "\uf783", IsTabStop = false, Title = "День"});
		        my_time.Items.Add(new ShellContent {Route = "home?route=1&subroute=1", FlyoutIcon = "\uf784", IsTabStop = false, Title = "Неделя"});
		        my_time.Items.Add(new ShellContent {Route = "home?route=1&subroute=2", FlyoutIcon = "\uf133", IsTabStop = false, Title = "Месяц"});
	        }

	        // e) Расписание Группы
	        if (IdentityService.UserIdentity.CheckEnterpriseAdminRole || IdentityService.UserIdentity.RoleBag.Any(r => r.template_name.Equals("Res_EmployeePortalGroupSchedule")))
	        {
		        my_time.Items.Add(new ShellContent {Route = "home?route=1&subroute=3", FlyoutIcon = "\uF46C", IsTabStop = false, Title = "Расписание Группы"});
		        Routing.RegisterRoute("team_peeker", typeof(OrgstructurePeekerPage));
	        }

	        // f) Мои Отчеты
	        if (IdentityService.UserIdentity.CheckEnterpriseAdminRole ||
	            IdentityService.UserIdentity.RoleBag.Any(r => r.type_name.Equals("Res_EmployeePortalPersonViewMyReport")))
	        {
		        ext_group.Items.Add(new ShellContent
		        {
			        Route = "my_report",
			        FlyoutIcon = "\uF080",
			        IsTabStop = false,
			        ContentTemplate = new DataTemplate(typeof(MyReportPage)),
			        Title = "Мой Отчет"
		        });
				
		        Routing.RegisterRoute("my_report", typeof(MyReportPage));

	        }

	        // g) Отчеты сервера, заработок по часовой ставке, отсутствия: страницы поверх main/home
	        foreach (var set in IdentityService.ApplicationControlSet.Where(s => s.ControlSet == "DynamicReport"))
	        {
		        // Only the last path segment is registered; for example, "main/home/x" gives "x".
		        // It is unregistered first so that a repeated login can register it again.
		        var route = set.ApplicationRoute.Split('/').Last();
		        Routing.UnRegisterRoute(route);
		        Routing.RegisterRoute(route, typeof(Views.reports.DynamicReport));
	        }
	        // These two routes are registered for every user, with no role check.
	        Routing.UnRegisterRoute("hour_rate");
	        Routing.UnRegisterRoute("absence");
	        Routing.RegisterRoute("hour_rate", typeof(Views.common.OrgHourRateSalaryPage));
	        Routing.RegisterRoute("absence", typeof(MyTimeAbsencePage));
        }

        protected override async void OnNavigating(ShellNavigatingEventArgs args)
        {
	        
	        base.OnNavigating(args);
	        try
	        {
		        // Navigations with a non-empty location pass through unchanged; only an empty
		        // target is redirected.
		        if (!string.IsNullOrWhiteSpace(args.Target.Location.OriginalString))
		        {
			        return;
		        }

		        // A navigation that cannot be cancelled is left alone, because it cannot be
		        // redirected.
		        if (!args.CanCancel)
		        {
			        return;
		        }
					
		        args.Cancel();

		        // The redirect to home runs without animation.
		        await GoToAsync("///main/home", false);

	        }
	        catch (Exception)
	        {
		       
	        }
        }

        /// <summary>
        /// A new Command is built each time the property is read.
        /// </summary>
        public ICommand ExecuteLogout => new Command(async () => await Logout_Task());

        public async Task Logout_Task()
        {
            Current.FlyoutIsPresented = false;
            // The absolute "///login" route replaces the current navigation stack.
            await GoToAsync("///login");
        }

        public ICommand ExecuteOptions => new Command(async () =>
        {
	        Current.FlyoutIsPresented = false;
	        // The relative "/options" route pushes the settings page that the constructor
	        // registered.
	        await GoToAsync("/options");
        });
    }
}
