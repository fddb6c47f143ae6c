/*
 * Holds the state of a tabbed schedule page: the tab count, the visibility and text colour of the
 * group tab, the colours, and the selected tab index. CheckRights sets these from the user's
 * roles. Setting SelectedIndex caches the index and raises SelectedTabIndex for listeners. The
 * class resolves its own IIdentityService from the Splat locator.
 */
using BraneTec.Common.core.events;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using Splat;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.Color;
using Plugin.Connectivity;

namespace BraneTec.Common.ViewModels.person
{
    public class ScheduleViewModel : BaseViewModel
    {
        IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        /// <summary>
        /// Resolved when the instance is created; the setter allows it to be replaced after
        /// construction.
        /// </summary>
        IIdentityService IdentityService{get; set;} = Locator.Current.GetService<IIdentityService>();
        public event EventHandler<TabChangedEventArgs> SelectedTabIndex;
        public ScheduleViewModel()
        {
            if(!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
        }
        public int TabCount { get; set; }
        public Color MainBackgroundColor
        {
            get { return this._mainBackgroundColor; }
            set { SetProperty(ref this._mainBackgroundColor, value); }
        }
        public Color MainTextColor
        {
            get { return this._mainTextColor; }
            set { SetProperty(ref this._mainTextColor, value); }
        }
        public Color VarTextColor
        {
            get { return _varTextColor; }
            set
            {
                SetProperty(ref this._varTextColor, value);
            }
        }

        bool _isGroupVisible;
        public bool IsGroupVisible
        {
            get { return _isGroupVisible; }
            set { SetProperty(ref this._isGroupVisible, value); }
        }

        public int CachedIndex { get; set; }


        private int _selectedItemIndex;
        public int SelectedIndex
        {
            get { return _selectedItemIndex; }
            set
            {
                SetProperty(ref _selectedItemIndex, value);
                // CachedIndex mirrors every assignment, and the event fires even when the value
                // did not change.
                CachedIndex = value;
                SelectedTabIndex?.Invoke(this, new TabChangedEventArgs() { Index = value });
            }
        }

        public void CheckRights()
        {
            // By default there are three tabs, the group tab is hidden and its text is lavender;
            // enterprise admins, or users holding any role whose template_name is
            // "Res_EmployeePortalGroupSchedule", get four tabs, a visible group tab and black
            // text.
            TabCount = 3;
            IsGroupVisible = false;
            VarTextColor = Lavender;
            if (IdentityService.UserIdentity.CheckEnterpriseAdminRole || IdentityService.UserIdentity.RoleBag.Any(r => r.template_name.Equals("Res_EmployeePortalGroupSchedule")))
            {
                IsGroupVisible = true;
                VarTextColor = Black;
                TabCount = 4;
            }
        }

    }
}
