/*
 * Shows a schedule page whose tab control holds day, week and month views, plus a group view when
 * the view model allows it. The constructor builds the tabs, then rebuilds them whenever a
 * PinPageViewModel sends the "AuthFunctions" message, so rights and header colors follow the
 * current identity. Tab switches come from the view model's SelectedTabIndex event. Each switch
 * tells the shown subview it is appearing, tells the day, week and month views that are hidden
 * that they are disappearing, and caches the index. Tap handlers either navigate by route, or
 * reset the selected person to the signed-in user, save the profile and refresh the current tab.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    using core;
    using core.config;
    using core.events;
    using Services.Data;
    using Services.Identity;
    using Services.Routing;
    using Splat;
    using ViewModels;
    using ViewModels.person;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleView
    {
        private const string Tag = nameof(ScheduleView);
        
        private IRoutingService NavigationService
        {
            get;
        } = Locator.Current.GetService<IRoutingService>();

        private IIdentityService IdentityService
        {
            get;
            set;
        } = Locator.Current.GetService<IIdentityService>();

        private ScheduleViewModel ViewModel
        {
            get;
        } = Locator.Current.GetService<ScheduleViewModel>();

        /// <summary>
        /// Each CompileTabs call replaces these subview instances; sgView keeps whatever an earlier
        /// build assigned when the group tab is later left out.
        /// </summary>
        private ScheduleDayView sdView;
        private ScheduleWeekView swView;
        private ScheduleMonthView smView;
        private ScheduleGroupView sgView;

        public ScheduleView()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // Runs after BindingContext is set, because CompileTabs reads rights from the same
            // ViewModel instance.
            CompileTabs();
            // The subscriber is this page, so the tabs are rebuilt for every login message, not
            // only the first.
            MessagingCenter.Subscribe<PinPageViewModel, string>( this, "AuthFunctions",
                LoginEvent );
            ViewModel.SelectedTabIndex += TabChanged;
        }

        private async void LoginEvent( PinPageViewModel sender, string arg )
        {
            // The tab items are UI elements, so the rebuild is marshalled to the main thread.
            await Device.InvokeOnMainThreadAsync( CompileTabs );
        }

        private void CompileTabs()
        {
            // Must run before IsGroupVisible is read below, which decides whether the fourth tab
            // exists.
            ViewModel.CheckRights();
            shdlView.SelectedItemHeaderTextColor = IdentityService.SelectedIconColor;
            shdlView.SelectedItemIndicatorColor = IdentityService.SelectedIconColor;
            shdlView.ItemHeaderTextColor = IdentityService.IconColor;
            // Clearing first keeps repeated builds from stacking duplicate tabs; the add order
            // fixes indexes 0 day, 1 week, 2 month, 3 group, which the switches below depend on.
            shdlView.Items.Clear();

            sdView = new ScheduleDayView();
            shdlView.Items.Add( new DevExpress.XamarinForms.Navigation.TabViewItem
            {
                HeaderText = "День",
                HeaderFontSize = 13,
                Content = sdView,
            } );
            swView = new ScheduleWeekView();
            shdlView.Items.Add( new DevExpress.XamarinForms.Navigation.TabViewItem
            {
                HeaderText = "Неделя",
                HeaderFontSize = 13,
                Content = swView
            } );
            smView = new ScheduleMonthView();
            shdlView.Items.Add( new DevExpress.XamarinForms.Navigation.TabViewItem
            {
                HeaderText = "Месяц",
                HeaderFontSize = 13,
                Content = smView
            });

            // Without group rights only three tabs exist, so index 3 cannot be chosen from the tab
            // control.
            if( !ViewModel.IsGroupVisible )
                return;
            
            sgView = new ScheduleGroupView();
            shdlView.Items.Add( new DevExpress.XamarinForms.Navigation.TabViewItem
            {
                HeaderText = "Группа",
                HeaderFontSize = 13,
                Content = sgView
            } );
        }

        /// <summary>
        /// The default of -1 leaves the current tab untouched; for example, PageAppearing(2)
        /// selects the month tab, calls PageDisAppearing on the day and week views and
        /// PageAppearing on the month view.
        /// </summary>
        public void PageAppearing(int subview = -1)
        {
            if (!subview.Equals(-1))
            {
                shdlView.SelectedItemIndex = subview;
                SelectContent(subview);
            }
        }

        private void TabChanged( object sender, TabChangedEventArgs selection )
        {
            SyncContent( selection.Index );
            // Cached after notifying the subviews, so the view model holds the index of the tab
            // now shown.
            ViewModel.CachedIndex = selection.Index;
        }

        private async void SyncContent( int selection )
        {
            await Device.InvokeOnMainThreadAsync( () =>
            {
                // Case 3 only signals the group view; the day, week and month views get no
                // disappearing call there, and any other index does nothing.
                switch( selection )
                {
                    case 0:
                        swView?.PageDisAppearing();
                        smView?.PageDisAppearing();
                        sdView?.PageAppearing();
                        break;
                    case 1:
                        sdView?.PageDisAppearing();
                        smView?.PageDisAppearing();
                        swView?.PageAppearing();
                        break;
                    case 2:
                        sdView?.PageDisAppearing();
                        swView?.PageDisAppearing();
                        smView?.PageAppearing();
                        break;
                    case 3:
                        sgView?.PageAppearing();
                        break;
                }
            } );
        }

        private async void SelectContent( int selection )
        {
            // Same switch as SyncContent, used when the page selects a tab itself rather than
            // reacting to the event.
            await Device.InvokeOnMainThreadAsync( () =>
            {
                switch( selection )
                {
                    case 0:
                        swView?.PageDisAppearing();
                        smView?.PageDisAppearing();
                        sdView?.PageAppearing();
                        break;
                    case 1:
                        sdView?.PageDisAppearing();
                        smView?.PageDisAppearing();
                        swView?.PageAppearing();
                        break;
                    case 2:
                        sdView?.PageDisAppearing();
                        swView?.PageDisAppearing();
                        smView?.PageAppearing();
                        break;
                    case 3:
                        sgView?.PageAppearing();
                        break;
                }
            } );
        }

        private void GoToFrontView_OnTapped( object sender, EventArgs ev )
        {
            try
            {
                // Any navigation exception is swallowed, so a failed tap simply leaves the page
                // where it is.
                NavigationService.NavigateTo( "//main/home?route=0" );
            }
            catch ( Exception )
            {
                // ignored
            }
        }

        private void SelectTeam_OnTapped( object sender, EventArgs ev )
        {
            try
            {
                NavigationService.NavigateTo( "//main/home/team_peeker" );
            }
            catch ( Exception )
            {
            }
        }

        private async void GetRootPerson_OnTapped( object sender, EventArgs ev )
        {
            try
            {
                // Points the profile back at the signed-in user's own person code, account and a
                // "last first middle" name.
                IdentityService.CurrentProfile.SelectedPerson = IdentityService.CurrentProfile.PersonCode;
                IdentityService.CurrentProfile.SelectedAdAccount = IdentityService.UserIdentity.PersonIdentity.ad_account;
                IdentityService.CurrentProfile.SelectedPersonName = $"{IdentityService.PersonInfo.last_name} {IdentityService.PersonInfo.first_name} {IdentityService.PersonInfo.middle_name}";
                // The profile is saved before the current tab is refreshed, so the refreshed
                // subview sees the reset selection.
                await IdentityService.SaveUserProfile();
                SyncContent( shdlView.SelectedItemIndex );
            }
            catch ( Exception )
            {
            }
        }
    }
}
