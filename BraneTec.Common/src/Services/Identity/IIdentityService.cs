/*
 * Declares the identity state shared across the app and the operations around it. The state covers
 * the device and user context, the current profile, header and token values, person and identity
 * structures, application parameters and control sets, selected teams, view date, route, and flags
 * for authentication and sign-in progress. It also includes read-only theme colours. Operations
 * save or drop the profile, initialise with a view date, and register or sign in with an optional
 * UserContext, returning WsReturnInfo.
 */
using BraneTec.Common.core.config;
using BraneTec.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneTec.Common.Services.Identity
{
    public interface IIdentityService
    {
        DeviceInformation DeviceInformation { get; set; }

        BraneTec.Common.Models.UserContext UserContext { get; set; } 

        BraneTec.Common.Models.UserProfile CurrentProfile { get; set; }
        string IdentityPersonName { get; }

        Task SaveUserProfile();

        Task DropUserProfile();

        string DefaultHeaderValue { get; }

        string Token { get; }

        string ViewToken { get; }

        PersonInfo PersonInfo { get; set; }
        UserIdentityStructure UserIdentity { get; set; }
        List<ApplicationParameters> ApplicationParameters { get; set; }
        List<ApplicationControlSet> ApplicationControlSet { get; set; }
        SelectedTeams Teams { get; set; }
        bool SelectedTeamsChanged { get; set; }
        string ApplicationVersion { get; set; }
        DateTime ViewDate { get; set; }
        bool HasProfile { get; }
        RouteInfo RouteInfo { get; set; }
        bool IsAuthenticated { get; set; }
        bool IsSigningIn { get; set; }

        Color MainBackgroundColor { get; }

        Color MainTextColor { get; }

        Color StatusBarColor { get; }

        Color IconColor { get; }

        Color SelectedIconColor { get; }

        /// <summary>
        /// When the argument is omitted, DateTime.MinValue is passed.
        /// </summary>
        Task Init(DateTime viewDate = default(DateTime));

        Task<WsReturnInfo> Registry(UserContext info = null);

        Task<WsReturnInfo> SignIn(UserContext info = null);
    }
}
