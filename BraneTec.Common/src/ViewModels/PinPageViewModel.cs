/*
 * Drives a four-digit PIN screen that either signs in a stored profile or finishes a registration
 * that was started from a scanned code. DrawControls has to run when the page appears: it resets
 * the digits and attempt count, initializes IdentityService and decides whether the keypad is
 * enabled. Each key goes through ProcessKeyPressed, which builds Password and fills the masked
 * PText0 to PText3 slots by reflection; the fourth digit starts ExecuteSignIn. ExecuteSignIn
 * either checks the PIN locally and calls SignIn, or calls Registry for the pending UserContext,
 * then navigates home or shows the error. Connectivity events switch between the main grid and the
 * offline panel.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using BraneTec.Common.core.config;
using BraneTec.Common.core.extensions;
using BraneTec.Common.core.platform;
using BraneTec.Common.core.utils;
using BraneTec.Common.Models;
using BraneTec.Common.Views;
using Plugin.Connectivity;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using IRoutingService = BraneTec.Common.Services.Routing.IRoutingService;

namespace BraneTec.Common.ViewModels
{
    internal class PinPageViewModel : BaseViewModel
    {
        private bool _netUnreachableVisible;
        private bool _netMainGridVisible = true;

        private string _userInfo;
        private string _opsDescription;
        private string _errorInfo;

        /// <summary>
        /// These are the masked display slots, one per digit. ProcessKeyPressed reaches them by the
        /// name PText plus an index through reflection, so renaming them breaks the keypad display
        /// without any compile error.
        /// </summary>
        private string _pText0, _pText1, _pText2, _pText3;
        private string _back;

        private bool _isKeyboardEnabled, _isIndicatorEnabled;

        /// <summary>
        /// Raised with this instance and the text AuthFunctions after a sign-in or registration
        /// returns a success status.
        /// </summary>
        public static event Action<PinPageViewModel, string> ActionLogin;

        /// <summary>
        /// Starting value for AttemptsLeft; DrawControls puts it back each time the page is drawn.
        /// </summary>
        private const int PinAttempts = 3;

        /// <summary>
        /// Wrong PINs left before the PIN entry is started over
        /// </summary>
        public int AttemptsLeft { get; set; } = PinAttempts;

        private IRoutingService NavigationService { get; } =
            Locator.Current.GetService<IRoutingService>();

        #region ctor
        public PinPageViewModel()
        {
            ExecuteRegistration = new Command(Register);
            // Key presses are only accepted while IsKeyboardEnabled is true. Its setter calls
            // ChangeCanExecute, so bound buttons update when it changes.
            KeyPressed = new Command<object>(ProcessKeyPressed, _ => IsKeyboardEnabled);

            // The starting visibility comes from Xamarin.Essentials and treats None or Unknown as
            // offline. Later changes arrive through the connectivity plugin event subscribed
            // below.
            if (Connectivity.NetworkAccess == NetworkAccess.None ||
                Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                MainGridVisible = false;
                NetUnreachableVisible = true;
            }

            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            var isConnected = e.IsConnected;

            MainGridVisible = isConnected;
            NetUnreachableVisible = !isConnected;
        }

        /// <summary>
        /// Only full Internet access counts as connected here; Local or ConstrainedInternet access
        /// hides the main grid.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var isConnected = e.NetworkAccess == NetworkAccess.Internet;

            MainGridVisible = isConnected;
            NetUnreachableVisible = !isConnected;
        }
        #endregion

        #region properties
        /// <summary>
        /// Sizes come from Width divided by ScreenDensity. For example, Width 1080 at density 3
        /// gives 360 units, so the key radius is 360 / 4 * 0.35 = 31.5, a digit box is 63 high and
        /// the keypad is 288 high.
        /// </summary>
        public double KeyElementRadius => Width / ScreenDensity / 4 * 0.35;
        public double PassElementHeight => Width / ScreenDensity / 4 * 0.7;
        public double KeyPadHeight => Width / ScreenDensity * 0.8;

        private bool IsSigningIn => IdentityService.IsSigningIn;
        private bool HasProfile => IdentityService.HasProfile;

        private UserProfile CurrentProfile => IdentityService.CurrentProfile;
        private UserContext UserContext => IdentityService.UserContext;

        public bool MainGridVisible
        {
            get => _netMainGridVisible;
            set => SetProperty(ref _netMainGridVisible, value);
        }

        public bool NetUnreachableVisible
        {
            get => _netUnreachableVisible;
            set => SetProperty(ref _netUnreachableVisible, value);
        }

        public string UserInfo
        {
            get => _userInfo;
            set => SetProperty(ref _userInfo, value);
        }
        public string OpsDescription
        {
            get => _opsDescription;
            set => SetProperty(ref _opsDescription, value);
        }

        public string ErrorInfo
        {
            get => _errorInfo;
            set => SetProperty(ref _errorInfo, value);
        }

        public string PText0
        {
            get => _pText0;
            set => SetProperty(ref _pText0, value);
        }
        public string PText1
        {
            get => _pText1;
            set => SetProperty(ref _pText1, value);
        }
        public string PText2
        {
            get => _pText2;
            set => SetProperty(ref _pText2, value);
        }
        public string PText3
        {
            get => _pText3;
            set => SetProperty(ref _pText3, value);
        }

        public string Back
        {
            get => _back;
            set => SetProperty(ref _back, value);
        }

        /// <summary>
        /// ChangeCanExecute runs after the new value is stored so that KeyPressed checks
        /// IsKeyboardEnabled again. The cast needs KeyPressed to stay a Command or a subclass of
        /// it.
        /// </summary>
        public bool IsKeyboardEnabled
        {
            get => _isKeyboardEnabled;
            set
            {
                SetProperty(ref _isKeyboardEnabled, value);
                ((Command)KeyPressed).ChangeCanExecute();
            }
        }

        public bool IsIndicatorEnabled
        {
            get => _isIndicatorEnabled;
            set => SetProperty(ref _isIndicatorEnabled, value);
        }

        /// <summary>
        /// Holds the digits entered so far, 0 to 4 characters. Its length, not PassPosition,
        /// decides which slot the next key fills.
        /// </summary>
        private string Password { get; set; }

        /// <summary>
        /// Read on each access, so each sign-in or registration asks the platform notifier for the
        /// token again.
        /// </summary>
        private string MessagingContext =>
            DependencyService.Get<IPlatformNotifier>().GetGoogleToken();

        private int PassPosition { get; set; }

        #endregion
        /// <summary>
        /// Must run before any input. It also clears IsAuthenticated, so showing this page ends the
        /// current authenticated state.
        /// </summary>
        public async void DrawControls()
        {
            IdentityService.IsAuthenticated = false;
            ErrorInfo = string.Empty;
            PText0 = PText1 = PText2 = PText3 = string.Empty;
            Password = string.Empty;
            PassPosition = 0;
            AttemptsLeft = PinAttempts;

            // ConfigureAwait(true) keeps the continuation on the captured context, where the bound
            // property setters below are then called.
            await IdentityService.Init().ConfigureAwait(true);

            
            // When both exist, the pending registration context is preferred over the stored
            // profile for the greeting's first name.
            if (IdentityService.HasProfile || IdentityService.UserContext != null)
            {
                var firstName = IdentityService.UserContext == null
                    ? CurrentProfile.FirstName
                    : IdentityService.UserContext.FirstName;

                UserInfo = $"{firstName}, \r\nздравствуйте!";

                // The prompt text depends on IsSigningIn: one wording asks for the existing PIN
                // and the other asks for a new one.
                OpsDescription = $"Введите " +
                    (IsSigningIn ? " " : "новый ") +
                    $"PIN - код";

                IsKeyboardEnabled = true;
            }
            else
            {
                UserInfo = "Добро пожаловать!";
                OpsDescription = "Выполните регистрацию";

                // With neither a profile nor a context there is nothing to sign in to, so the
                // keypad stays disabled and only the registration command is useful.
                IsKeyboardEnabled = false;
            }
        }
        #region commands
        public ICommand ExecuteRegistration { get; set; }
        public ICommand KeyPressed { get; private set; }

        private void Register()
        {
            NavigationService.NavigateTo("/login/registration");
        }

        private async void ProcessKeyPressed(object sender)
        {
            // The command parameter is a digit or B for backspace. String interpolation turns a
            // null parameter into an empty string.
            var sVal = $"{sender}";

            // Recomputed from Password on every press, so the position always matches the digits
            // actually stored.
            PassPosition = string.IsNullOrEmpty(Password) ? 0 : Password.Length;

            if(sVal.Equals("B"))
            {
                Back = "back";

                // Example: with Password 12 the position is 2, and the decrement makes it 1.
                // PText1 is then cleared and Password becomes 1. On an empty Password the
                // decrement gives -1 and the position resets to 0.
                if(--PassPosition >= 0)
                {
                    GetType().GetProperty($"PText{PassPosition}")?.SetValue(this, string.Empty);
                    if (PassPosition >= 0 && PassPosition + 1 <= 3)
                    {
                        GetType().GetProperty($"PText{PassPosition}")?.SetValue(this, string.Empty);
                    }

                    // The range keeps the first PassPosition characters and drops the last one.
                    Password = Password[0..PassPosition];
                }
                else
                {
                    PassPosition = 0;
                }
            }
            else
            {
                // Positions 0 to 3 accept a digit; a press at position 4 or higher is ignored.
                if (PassPosition <= 3)
                {
                    Password += sVal;

                    // PassPosition still holds the index from before the append, so the digit just
                    // added masks the slot with that index.
                    await Device.InvokeOnMainThreadAsync(
                        () =>
                        {
                            GetType().GetProperty($"PText{PassPosition}")?.SetValue(this, "*");
                        });

                    if (Password.Length < 4) return;

                    // A short pause lets the fourth mask be drawn before sign-in starts.
                    await Task.Delay(100);

                    await ExecuteSignIn();
                }
            }
        }

        /// <summary>
        /// Picks its path from state. A stored profile in signing-in mode is checked locally and
        /// then sent to SignIn; otherwise a pending UserContext is sent to Registry. A null
        /// response means neither path applied, so the keypad is disabled and registration is
        /// requested.
        /// </summary>
        private async Task ExecuteSignIn()
        {
            IsIndicatorEnabled = true;

            WsReturnInfo wsResponse = null;

            if (HasProfile && IdentityService.IsSigningIn)
            {
                try
                {
                    // A PIN that differs from the value StringFromEString gives for the stored
                    // AccessCode throws here. The catch turns it into the same Unauthorized
                    // response that any exception from SignIn produces.
                    if (!Password.Equals(StringFromEString(CurrentProfile.AccessCode, true)))
                    {
                        throw new Exception();
                    }

                    wsResponse = await IdentityService.SignIn(new UserContext
                    {
                        HostId = HostEnvironment.GetHostId(),
                        PersonCode = CurrentProfile.PersonCode,
                        FirstName = CurrentProfile.FirstName,
                        LastName = CurrentProfile.LastName,
                        DefaultTimeZone = TimeZoneInfo.Local.Id,
                        ServiceUrls = CurrentProfile.ServiceUrls,
                        Pin = Password,
                        MessagingContext = MessagingContext
                    });
                }
                catch
                {
                    wsResponse = new WsReturnInfo
                    {
                        ReasonPhrase = "Введен неверный PIN - код",
                        StatusCode = HttpStatusCode.Unauthorized
                    };
                }
            }
            else if (UserContext != null)
            {
                // Before Registry sends the pending context, it receives the entered PIN, the
                // messaging token and the local time zone id.
                IdentityService.UserContext.Pin = Password;
                IdentityService.UserContext.MessagingContext = MessagingContext;
                IdentityService.UserContext.DefaultTimeZone = TimeZoneInfo.Local.Id;
                wsResponse = await IdentityService.Registry();
            }

            IsIndicatorEnabled = false;
            ErrorInfo = string.Empty;

            if (wsResponse != null)
            {
                // Set for every non-null response, so the next DrawControls shows the sign-in
                // prompt even after a rejected registration.
                IdentityService.IsSigningIn = true;

                switch (wsResponse.StatusCode)
                {
                    // A status code left at its default value counts as success, just like OK and
                    // Accepted.
                    case default(HttpStatusCode):
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Accepted:
                        // Success is announced through MessagingCenter, the ActionLogin event and
                        // PinPage.OnFinishPin before navigating to the main home route.
                        MessagingCenter.Send(this, "PersonInfo", IdentityService.PersonInfo);
                        MessagingCenter.Send(this, "AuthFunctions", "AuthFunctions");
                        ActionLogin?.Invoke(this, "AuthFunctions");
                        PinPage.OnFinishPin(this, "AuthFunctions");

                        DependencyService.Get<IPlatformNotifier>().SetStatusBarColor(Color.FromHex("#858295"));

                        try
                        {
                            await NavigationService.NavigateTo("///main/home");
                        }
                        catch (Exception exception)
                        {
                            await NavigationService.NavigateTo("///main/home");
                        }
                        break;

                    default:
                        IsKeyboardEnabled = true;
                        ErrorInfo = wsResponse.ReasonPhrase;
                        ToastView.Instance.ShowToast(ErrorInfo, ToastType.Warning);
                        // AttemptsLeft starts at 3, so the first wrong PIN leaves 2 and the second
                        // leaves 1. At that point PinPage.OnFinishPin receives the error text.
                        if (--AttemptsLeft <= 1) PinPage.OnFinishPin(this, ErrorInfo);
                        break;
                }
            }
            else
            {
                IsKeyboardEnabled = false;
                OpsDescription = "Выполните регистрацию";
                ErrorInfo = "Неудачная попытка авторизации!";
                ToastView.Instance.ShowToast(ErrorInfo, ToastType.Error);
            }

            // Runs for every outcome, so the next key press starts again at slot 0.
            PText0 = PText1 = PText2 = PText3 = Password = string.Empty;
        }

        #endregion
    }
}
