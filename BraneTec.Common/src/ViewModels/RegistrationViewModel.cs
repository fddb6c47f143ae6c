/*
 * Turns a scanned QR code into a pending registration for the PIN screen. OnScanResult decodes
 * Result.Text with StringFromEString and splits it on '|' into five or six fields. It then drops
 * the stored profile and puts a new UserContext on IdentityService before navigating back. Any
 * failure is written to the ErrorInfo of the PinPageViewModel resolved from the locator, which the
 * constructor clears first.
 */
using System;
using System.Globalization;
using BraneTec.Common.core.exceptions;
using BraneTec.Common.core.extensions;
using BraneTec.Common.core.utils;
using BraneTec.Common.Models;
using Splat;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;
using IRoutingService = BraneTec.Common.Services.Routing.IRoutingService;

namespace BraneTec.Common.ViewModels
{
    internal class RegistrationViewModel : BaseViewModel
    {
        private Result _result;

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        /// <summary>
        /// Resolved from the Splat locator. Error text written here reaches the PIN page only if
        /// the locator returns the same instance that page binds to.
        /// </summary>
        private PinPageViewModel LoginModel { get; set; } = Locator.Current.GetService<PinPageViewModel>(); 

        public RegistrationViewModel()
        {
            LoginModel.ErrorInfo = string.Empty;

            ExecuteBack = new Command(Back);
            ParseQr = new Command(OnScanResult);
        }

        public ICommand ExecuteBack { get; set; }

        public ICommand ParseQr { get; set; }
        public bool IsAnalyzing { get; set; }

        public Result Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }

        private async void Back()
        {
            await NavigationService.GoBack();
        }

        private async void OnScanResult()
        {
            try
            { 
                IsAnalyzing = false;

                // Texts that are empty or shorter than 100 characters are ignored without setting
                // any error, so short or unrelated scans do nothing.
                if (string.IsNullOrEmpty(Result.Text) || Result.Text.Length < 100)
                {
                    return;
                }

                string userContext;

                try
                {
                    userContext = StringFromEString(Result.Text, true);
                }
                catch (Exception e)
                {
                    throw new TokenFormatUnknownException("Token format unknown", e);
                }

                // Field order: 0 is the person code GUID, 1 the first name, 2 the last name, 3 the
                // service URL, 4 the timestamp, and an optional 5 is a flag.
                var tokenParts = userContext.Split(new []{'|'});

                if (tokenParts.Length < 5 || tokenParts.Length > 6)
                {
                    throw new TokenContextUnknownException("Token format unknown");
                }

                if (string.IsNullOrEmpty(tokenParts[3]))
                {
                    throw new TokenCheckerDestinationUnknownException("Unknown destination address");
                }

                // One trailing slash is removed; for example, a value ending in api/ is stored
                // ending in api.
                if (tokenParts[3].EndsWith("/"))
                    tokenParts[3] = tokenParts[3].Substring(0, tokenParts[3].Length - 1);

                // Runs before the GUID and the timestamp are parsed below, so if either fails to
                // parse, the stored profile has still been removed.
                await IdentityService.DropUserProfile();

                // AuthTimestamp must match yyyy-MM-dd HH:mm:ss.fff exactly, in the invariant
                // culture. IsTalmevik is true only when a sixth field equals true, ignoring case.
                IdentityService.UserContext = new UserContext
                {
                    HostId = HostEnvironment.GetHostId(), 
                    PersonCode = Guid.Parse(tokenParts[0]),
                    FirstName = tokenParts[1],
                    LastName = tokenParts[2],
                    ServiceUrls = tokenParts[3],
                    AuthTimestamp = DateTime.ParseExact(tokenParts[4], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    IsTalmevik = tokenParts.Length.Equals(6) && tokenParts[5].ToLower().Equals("true")
                };

                // With IsSigningIn false, the PIN page asks for a new PIN and ExecuteSignIn takes
                // the Registry path for this context.
                IdentityService.IsAuthenticated = false;
                IdentityService.IsSigningIn = false;

                Back();
            }
            catch (TokenFormatUnknownException e)
            {
                LoginModel.ErrorInfo = e.Message;
            }
            catch (TokenContextUnknownException e)
            {
                LoginModel.ErrorInfo = e.Message;
            }
            catch (TokenCheckerDestinationUnknownException e)
            {
                LoginModel.ErrorInfo = e.Message;
            }
            catch (Exception e)
            {
                LoginModel.ErrorInfo = e.Message;
            }
        }
    }
}
