/*
 * Keeps the signed-in user's state in memory and moves it between the server and the local
 * database. Init loads the cached profile, selected teams and application settings through
 * IDatabaseService. Registry and SignIn set UserContext and hand off to CompleteRegistration. That
 * method first records the server certificate thumbprint via CheckSerial, then posts the
 * UserContext bytes and decodes the returned UserIdentityStructure. It updates profile, teams and
 * settings, saves them and derives theme colors. One WsReturnInfo instance is overwritten by every
 * call, so a result reflects the latest request.
 */
using BraneTec.Common.core;
using BraneTec.Common.core.config;
using BraneTec.Common.core.exceptions;
using BraneTec.Common.core.extensions;
using BraneTec.Common.core.security;
using BraneTec.Common.core.utils;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Splat;

namespace BraneTec.Common.Services.Identity
{
    public partial class IdentityServiceStub : CryptFunctions, IIdentityService
    {
        /// <summary>
        /// Resolved from Splat when the service is built, so IDatabaseService must be registered
        /// before this class is created.
        /// </summary>
        IDatabaseService DatabaseService { get; } =
            Splat.Locator.Current.GetService<IDatabaseService>();

        public DeviceInformation DeviceInformation { get; set; }
        public bool IsAuthenticated { get; set; } //Пользователь прошел процедуру логина успешно
        public bool IsSigningIn { get; set; }
        public UserProfile CurrentProfile { get; set; }
        /// <summary>
        /// Reads CurrentProfile directly, so Init or a sign-in must have set CurrentProfile first.
        /// </summary>
        public bool HasProfile => !CurrentProfile.PersonCode.Equals(Guid.Empty);

        public string IdentityPersonName
        {
            get
            {
                if (!HasProfile) return String.Empty;

                // Joins last, first and middle name with single spaces; a missing part leaves a
                // doubled or trailing space.
                return CurrentProfile.LastName + " " +
                    CurrentProfile.FirstName + " " + CurrentProfile.MiddleName;
            }
        }

        /// <summary>
        /// CheckSerial, Registry, SignIn and CompleteRegistration all write into this same object
        /// and may return it.
        /// </summary>
        private WsReturnInfo ReturnInfo { get; set; } = new WsReturnInfo();


        private UserContext _userContext;
        public UserContext UserContext
        {
            get => _userContext;

            set
            {
                // A null assignment is ignored, keeping the previous context.
                if (value == null) return;

                _userContext = value;
                // Device fields are copied only at assignment time, so DeviceInformation must be
                // set before UserContext for them to be part of the payload sent to the server.
                if (DeviceInformation == null) return;

                _userContext.DeviceModel = DeviceInformation.Model;
                _userContext.Manufacturer = DeviceInformation.Manufacturer;
                _userContext.DeviceName = DeviceInformation.DeviceName;
                _userContext.OsVersion = DeviceInformation.OsVersion;
                _userContext.Platform = DeviceInformation.Platform;
                _userContext.Width = DeviceInformation.Width;
                _userContext.Height = DeviceInformation.Height;
                _userContext.ScreenDensity = DeviceInformation.ScreenDensity;
            }
        }

        public async Task SaveUserProfile()
        {
            if(HasProfile)
            {
                // Teams are kept in the profile as JSON text and refreshed here before saving;
                // without a profile nothing is written.
                CurrentProfile.Teams = JsonConvert.SerializeObject(Teams);
                await DatabaseService.SavePersonAsync(CurrentProfile);
            }
        }

        public async Task DropUserProfile()
        {
            // CleanDb deletes and recreates the whole database file, so parameters, control sets
            // and events go too, not just the profile.
            await DatabaseService.CleanDb();
        }

        public string DefaultHeaderValue { get; private set; }
        /// <summary>
        /// Derived on every read from the certificate thumbprint that CheckSerial captures, so it
        /// has meaning only after that call.
        /// </summary>
        public string Token { get { return StringToEString(DefaultHeaderValue, true); } }

        public string ViewToken
        {
            get
            {
                // Built fresh on each read from CurrentProfile and UserIdentity, so both must be
                // set, which happens after a successful sign-in or registration.
                var token = new ViewTokenStruct
                {
                    HostId = HostEnvironment.GetHostId(),
                    PersonCode = CurrentProfile.PersonCode,
                    IsTalmevik = CurrentProfile.IsTalmevik,
                    IsAdmin = UserIdentity.CheckEnterpriseAdminRole
                };

                return EStringFromObject(token, true);
            }
        }


        public PersonInfo PersonInfo { get; set; }

        public UserIdentityStructure UserIdentity { get; set; }

        public List<ApplicationParameters> ApplicationParameters { get; set; }

        public List<ApplicationControlSet> ApplicationControlSet { get; set; }
        public SelectedTeams Teams { get; set; }

        public bool SelectedTeamsChanged { get; set; }

        public string ApplicationVersion { get; set; }

        public DateTime ViewDate { get; set; }

        public RouteInfo RouteInfo { get; set; }

        public Color MainBackgroundColor { get; private set; }

        public Color MainTextColor { get; private set; }

        public Color StatusBarColor { get; private set; }

        public Color IconColor { get; private set; }

        public Color SelectedIconColor { get; private set; }

        public async Task Init(DateTime viewDate = new DateTime())
        {
            try
            {
                // A default DateTime argument leaves ViewDate as it was.
                if (!viewDate.Equals(new DateTime())) ViewDate = viewDate;

                ApplicationParameters = await DatabaseService.GetApplicationParametersAsync();
                ApplicationControlSet = await DatabaseService.GetApplicationControlSetAsync();

                CurrentProfile = await DatabaseService.GetPersonAsync();

                // A stored profile with no Teams text is discarded and replaced by a new
                // UserProfile with empty teams; a null profile from an empty table takes the same
                // path.
                if (CurrentProfile?.Teams == null ||
                    CurrentProfile.Teams.Length == 0)
                {
                    CurrentProfile = new UserProfile();
                    Teams = new SelectedTeams();
                }
                else
                {
                    // JSON that deserializes to null falls back to empty teams.
                    Teams = JsonConvert
                        .DeserializeObject<SelectedTeams>(CurrentProfile.Teams)
                        ?? new SelectedTeams();
                }

                // IsSigningIn mirrors whether a profile survived loading.
                IsSigningIn = HasProfile;
            }
            catch (Exception e)
            {
                //ignore - usable if has user profile only
            }
        }

        private async Task<WsReturnInfo> CheckSerial()
        {
            try
            {
                // This handler accepts the server certificate only when the platform found no
                // policy errors, and records its thumbprint in DefaultHeaderValue as a side effect
                // of the handshake.
                var httpClientHandler = new HttpClientHandler
                {
                    ClientCertificateOptions = ClientCertificateOption.Manual,
                    ServerCertificateCustomValidationCallback =
                        (message, cert, chain, errors) =>
                        {
                            if (errors != SslPolicyErrors.None || cert == null)
                                return false;

                            DefaultHeaderValue = cert.Thumbprint;
                            return true;
                        }
                };

                using var webClient = new HttpClient(httpClientHandler);

                var response =
                    await webClient.GetAsync(
                        $"{UserContext.ServiceUrls}/Auth/NoService");

                ReturnInfo.StatusCode = response.StatusCode;
                ReturnInfo.ReasonPhrase = response.ReasonPhrase;

                // Success and failure both return ReturnInfo; callers tell them apart by
                // StatusCode.
                if (response.IsSuccessStatusCode) return ReturnInfo;
            }
            catch (Exception e)
            {
                ReturnInfo.ReasonPhrase = e.Message;
                // Any exception, including a network failure, surfaces as
                // SerialNumberFormatUnknownException, which CompleteRegistration turns into
                // Forbidden.
                throw new SerialNumberFormatUnknownException(
                    "Serial Format Unknown " + e.Message);
            }

            return ReturnInfo;
        }

        /// <summary>
        /// With info null, UserContext must already be set; otherwise setting IsSignIn throws and
        /// only the message lands in ReturnInfo.
        /// </summary>
        public async Task<WsReturnInfo> Registry(UserContext info = null)
        {
            try
            {
                if (info != null) UserContext = info;

                // Set before the context is serialized, so the flag is part of the payload the
                // server receives.
                UserContext.IsSignIn = false;

                // True makes CompleteRegistration build a new profile and wipe the local database
                // before saving.
                return await CompleteRegistration("/Auth/Registration", true);
            }
            catch (Exception e)
            {
                ReturnInfo.ReasonPhrase = e.Message;
            }

            return ReturnInfo;
        }

        public async Task<WsReturnInfo> SignIn(UserContext info = null)
        {
            try
            {
                if (info != null) UserContext = info;

                UserContext.IsSignIn = true;

                // False keeps the existing CurrentProfile, updating only the selected person,
                // access code and IsTalmevik flag.
                return await CompleteRegistration("/Auth/SignIn", false);
            }
            catch (Exception e)
            {
                ReturnInfo.ReasonPhrase = e.Message;
            }

            return ReturnInfo;
        }

        class ViewTokenStruct
        {
            public Guid HostId { get; set; }
            public Guid PersonCode { get; set; }
            public bool IsTalmevik { get; set; }
            public bool IsAdmin { get; set; }
        }

        class Registration
        {
            public byte[] RegCode { get; set; }
        }

        async Task<WsReturnInfo> CompleteRegistration(string url, bool isRegistration)
        {
            try
            {
                // Without network access the attempt stops before any request and the dedicated
                // catch below reports RequestTimeout.
                if (Connectivity.NetworkAccess.Equals(NetworkAccess.None))
                    throw new NetworkUnreachableException("Сеть недоступна");

                // Cleared first so a failed attempt leaves the user unauthenticated.
                IsAuthenticated = false;

                // This handler also accepts a certificate with policy errors when its thumbprint
                // matches, case-insensitively, the one captured by CheckSerial.
                var handler = new HttpClientHandler
                {
                    ClientCertificateOptions = ClientCertificateOption.Manual,
                    ServerCertificateCustomValidationCallback =
                        (message, cert, chain, errors) =>
                            errors == SslPolicyErrors.None ||
                            (cert != null && !string.IsNullOrEmpty(DefaultHeaderValue) &&
                             string.Equals(cert.Thumbprint, DefaultHeaderValue,
                                 StringComparison.OrdinalIgnoreCase))
                };

                // The thumbprint is fetched once per service instance; a non-OK result from
                // CheckSerial ends the attempt with that status.
                if (string.IsNullOrEmpty(DefaultHeaderValue))
                {
                    var checkSerial = await CheckSerial();
                    if (checkSerial.StatusCode != HttpStatusCode.OK) return checkSerial; ;
                }

                using var client = new HttpClient(handler);
                // PassPhrase is set from the thumbprint before the UserContext is turned into
                // bytes and the reply decoded.
                PassPhrase = DefaultHeaderValue;

                var registerObject = new Registration();
                registerObject.RegCode = BytesFromObject(UserContext, true);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(
                        "application/json"));

                // The API-Token header carries Token, itself derived from the same thumbprint.
                client.DefaultRequestHeaders.Add("API-Token", Token);

                var result =
                    await client.PostAsync($"{UserContext.ServiceUrls}{url}",
                        registerObject.AsJson());

                ReturnInfo.StatusCode = result.StatusCode;
                ReturnInfo.ReasonPhrase = result.ReasonPhrase;

                // An HTTP failure returns the server's status and reason unchanged.
                if (!result.IsSuccessStatusCode)
                {
                    ReturnInfo.StatusCode = result.StatusCode;
                    ReturnInfo.ReasonPhrase = result.ReasonPhrase;
                    return ReturnInfo;
                }

                var values =
                    JsonConvert.DeserializeObject<Registration>(await result
                        .Content
                        .ReadAsStringAsync());

                // A body without RegCode becomes Forbidden; a RegCode that does not decode,
                // checked below, becomes Unauthorized.
                if (values?.RegCode == null)
                {
                    ReturnInfo.StatusCode = HttpStatusCode.Forbidden;
                    ReturnInfo.ReasonPhrase = "Registration Error";

                    return ReturnInfo;
                }

                var statusEo = ObjectFromEBytes<UserIdentityStructure>(
                    values.RegCode, true);

                if (statusEo == null)
                {
                    ReturnInfo.StatusCode = HttpStatusCode.Unauthorized;
                    ReturnInfo.ReasonPhrase = "Registration Error";

                    return ReturnInfo;
                }

                // Negative return codes map to 401 before the cast, so a server code of -5 reports
                // Unauthorized; other values are cast as they are.
                if (statusEo.ReturnCode < 0) statusEo.ReturnCode = 401;

                ReturnInfo.StatusCode = (HttpStatusCode)statusEo.ReturnCode;
                ReturnInfo.ReasonPhrase = statusEo.ReturnMessage;

                // A reply with an empty RoleBag is refused even when the return code signalled
                // success, and identity and profile stay unchanged.
                if (!statusEo.RoleBag.Any())
                {
                    ReturnInfo.StatusCode = HttpStatusCode.Unauthorized;
                    ReturnInfo.ReasonPhrase = "Отказ в доступе";
                    return ReturnInfo;
                }

                UserIdentity = statusEo;
                PersonInfo = new PersonInfo
                {
                    first_name = statusEo.PersonIdentity.first_name,
                    last_name = statusEo.PersonIdentity.last_name,
                    middle_name = statusEo.PersonIdentity.middle_name,
                    org_code = statusEo.PersonIdentity.org_id
                };
                // Called only after PersonInfo holds the new person.
                ViewModels.OptionsViewModel.OnUpdateUserDetail();

                ApplicationParameters = statusEo.ApplicationParameters;
                ApplicationControlSet = statusEo.ApplicationControlSets;

                IsAuthenticated = true;

                // Registration starts over: teams default to the person's organisation and a new
                // profile is built from UserContext, with the pin passed through StringToEString.
                if (isRegistration)
                {
                    Teams = new SelectedTeams
                    {
                        TreeType = TreeType.Orgstructure,
                        Groups = { UserIdentity.PersonIdentity.org_id }
                    };

                    CurrentProfile = new UserProfile
                    {
                        SelectedPerson = UserContext.PersonCode,
                        IsTalmevik = UserContext.IsTalmevik,
                        Teams = JsonConvert.SerializeObject(Teams),

                        PersonCode = UserContext.PersonCode,
                        FirstName = UserContext.FirstName,
                        LastName = UserContext.LastName,
                        AccessCode = CryptFunctions.Current.StringToEString(UserContext.Pin, true),
                        ServiceUrls = UserContext.ServiceUrls,
                        LastView = "///main/home"
                    };
                    // CleanDb wipes the database file before the saves below, so only the fresh
                    // profile and settings remain afterwards; running it later would erase them.
                    await DatabaseService.CleanDb();
                }
                else
                {
                    // For sign-in the saved teams are kept; a null or empty Teams string
                    // deserializes to null and falls back to a set whose Groups holds the person's
                    // org_id.
                    var outTeams =
                        JsonConvert
                            .DeserializeObject<SelectedTeams>(CurrentProfile
                                .Teams ?? string.Empty);

                    if (outTeams == null)
                    {
                        outTeams = new SelectedTeams
                        {
                            TreeType = TreeType.Orgstructure
                        };
                        outTeams.Groups.Add(UserIdentity.PersonIdentity.org_id);
                    }

                    Teams = outTeams;

                    CurrentProfile.SelectedPerson = UserContext.PersonCode;
                    CurrentProfile.AccessCode =
                        CryptFunctions.Current.StringToEString(UserContext.Pin, true);
                    CurrentProfile.IsTalmevik = UserIdentity.PersonIdentity.is_talmevik;
                }

                // Both flows record the AD account and the display name as last, first, middle.
                CurrentProfile.SelectedAdAccount = statusEo.PersonIdentity.ad_account;
                CurrentProfile.SelectedPersonName = $"{PersonInfo.last_name} {PersonInfo.first_name} {PersonInfo.middle_name}";

                // Profile, parameters and control sets are saved in this order, after all
                // in-memory state is updated.
                await DatabaseService.SavePersonAsync(CurrentProfile)
                    .ConfigureAwait(false);

                await DatabaseService
                    .SaveApplicationParametersAsync(ApplicationParameters)
                    .ConfigureAwait(false);

                await DatabaseService
                    .SaveApplicationControlSetAsync(ApplicationControlSet)
                    .ConfigureAwait(false);

                // Colors are derived only after the new parameters are in memory.
                InitColorSet();

                return ReturnInfo;
            }
            catch (NetworkUnreachableException e)
            {
                // Lack of network maps to RequestTimeout; every other exception, including
                // CheckSerial's, maps to Forbidden with the exception message.
                ReturnInfo.StatusCode = HttpStatusCode.RequestTimeout;
                ReturnInfo.ReasonPhrase = e.Message;
            }
            catch (Exception e)
            {
                ReturnInfo.StatusCode = HttpStatusCode.Forbidden;
                ReturnInfo.ReasonPhrase = e.Message;
            }

            return ReturnInfo;
        }

        void InitColorSet()
        {
            // With no control sets the colors are left as they were.
            if (ApplicationControlSet.Count <= 0) return;

            // Finds the style-set entry by ApplicationRoute, compared in lower case.
            var applicationIdMainStyleSetApplication =
                ApplicationControlSet
                    .FirstOrDefault(x =>
                        "main_app_color_set_parameters".Equals(x
                            .ApplicationRoute
                            .ToLower()))?.Id ?? Guid.Empty;


            // Each color is the str_value of the parameter for that style set whose property_tag
            // matches case-insensitively; a tag "TextColor" with "#222" yields MainTextColor #222,
            // while a missing tag falls back to the literal default.
            var textColor = ApplicationParameters
                                .FirstOrDefault(x => x.app_id.Equals(applicationIdMainStyleSetApplication) &&
                                                     "textcolor".Equals(x.property_tag.ToLower()))?.str_value ?? "#000";

            var backgroundColor =
                ApplicationParameters
                    .FirstOrDefault(
                        x => x.app_id.Equals(
                                 applicationIdMainStyleSetApplication) &&
                             "backgroundcolor".Equals(x.property_tag.ToLower()))
                    ?.str_value ?? "#FFF";

            var statusBarColor =
                ApplicationParameters
                    .FirstOrDefault(
                        p => p.app_id.Equals(
                                 applicationIdMainStyleSetApplication) &&
                             "statusbarcolor".Equals(
                                 p.property_tag.ToLower()))
                    ?.str_value ?? "#858295";

            var iconColor =
                ApplicationParameters
                    .FirstOrDefault(
                        x => x.app_id.Equals(
                                 applicationIdMainStyleSetApplication) &&
                             "iconcolor".Equals(x.property_tag.ToLower()))
                    ?.str_value ?? "#676767";

            var selectedIconColor =
                ApplicationParameters
                    .FirstOrDefault(
                        p => p.app_id.Equals(
                                 applicationIdMainStyleSetApplication) &&
                             "selectediconcolor".Equals(
                                 p.property_tag.ToLower()))
                    ?.str_value ?? "#3fcbff";

            // Color.FromHex parses the strings from the server as they are.
            MainBackgroundColor = Color.FromHex(backgroundColor);
            MainTextColor = Color.FromHex(textColor);
            StatusBarColor = Color.FromHex(statusBarColor);
            IconColor = Color.FromHex(iconColor);
            SelectedIconColor = Color.FromHex(selectedIconColor);
        }
    }
}
