/*
 * Hosts a web page that shows a group schedule and keeps it in step with the bound view model and
 * the user profile held by the identity service. The page calls back into the view through two
 * registered actions, one for the selected date and one for the selected person. Both callbacks
 * parse JSON on the main thread, update the view model and profile, save the profile, and swallow
 * any exception. PageAppearing copies the profile's date and person into the view model when they
 * differ, and any HTTP status raised by the web view sends the user to the login route.
 */
using System;
using System.Globalization;
using DevExpress.XamarinForms.CollectionView;
using BraneTec.Common.core.events;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.Services.Routing;
using BraneTec.Common.ViewModels.person;
using Newtonsoft.Json;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleGroupView : ContentView
    {
        private const string Tag = "ScheduleGroupView";
        /// <summary>
        /// Resolved from the Splat locator and made the BindingContext in the constructor, so
        /// bindings and code-behind share one instance.
        /// </summary>
        private GroupScheduleModel ViewModel { get; set; } = Locator.Current.GetService<GroupScheduleModel>();
        
        private IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();
        
        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        
        public ScheduleGroupView()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // The lambda returns false, so every certificate reaching this check is refused.
            webView.ShouldTrustUnknownCertificate = cert => false;
            webView.HttpStatus += HttpStatusEvent;
            webView.RegisterChangeAction1(GetSelectedValues);
            webView.RegisterChangeAction2(GetSelectedPerson);
        }

        /// <summary>
        /// The status code is not inspected; every raised status navigates to login.
        /// </summary>
        private void HttpStatusEvent(HttpStatusEventArgs code)
        {
            NavigationService.NavigateTo("///login");
        }

        public void SyncDate()
        {
            PageAppearing();
        }
        
        /// <summary>
        /// Values are copied only when something differs. A pending team change alone still
        /// re-copies the same date and person and clears the flag.
        /// </summary>
        public void PageAppearing()
        {
            if (!ViewModel.ViewDate.Equals(IdentityService.ViewDate)
                || !ViewModel.SelectedPerson.Equals(IdentityService.CurrentProfile.SelectedPerson)
                || IdentityService.SelectedTeamsChanged)
            {
                IdentityService.SelectedTeamsChanged = false;
                ViewModel.SelectedPerson = IdentityService.CurrentProfile.SelectedPerson;
                ViewModel.ViewDate = IdentityService.ViewDate;
            }
        }

        /// <summary>
        /// Takes the person's JSON from the page, stores its PersonDay, and writes code, account
        /// and a "Last First Middle" name to the profile. After saving, it sends the chosen person
        /// code back to the page.
        /// </summary>
        private async void GetSelectedPerson(string personInfo)
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var person = JsonConvert.DeserializeObject<SelectedGroupPersonObject>(personInfo).PersonDay;
                    ViewModel.PersonDay = person;
                    IdentityService.CurrentProfile.SelectedPerson = person.PersonCode;
                    IdentityService.CurrentProfile.SelectedAdAccount = person.AdAccount;
                    IdentityService.CurrentProfile.SelectedPersonName = $"{person.LastName} {person.FirstName} {person.MiddleName}";
                    await IdentityService.SaveUserProfile();

                    var data = new GroupPersonObject()
                    {
                        cls = "fa fa-bars",
                        data = IdentityService.CurrentProfile.SelectedPerson,
                    };

                    // Sent as the serialized GroupPersonObject, so the page receives the cls value
                    // and the person code.
                    await webView.Eval("return", JsonConvert.SerializeObject(data));
                });
                
            }
            catch (Exception)
            {
            }                
        }
        
        /// <summary>
        /// Handles the page's date selection; a date equal to the current profile date changes
        /// nothing.
        /// </summary>
        private async void GetSelectedValues(string info)
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var jsInfo = JsonConvert.DeserializeObject<ScheduleViewJsInfo>(info);

                    if (jsInfo != null)
                    {
                        // Must match yyyy-MM-dd exactly. Any other form throws, and the catch
                        // below ends the callback silently.
                        var updatedDateTime =
                            DateTime.ParseExact(jsInfo.SelectedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        
                        if (!updatedDateTime.Equals(IdentityService.ViewDate))
                        {
                            // Resets the holiday state first. The header then gets the new date,
                            // written in "d MMMM yyyy" form with the current culture's month name.
                            CleanHeader();
                            IdentityService.ViewDate = updatedDateTime;

                            ViewModel.SelectedDate = string.Format(@"{0:d MMMM yyyy}", IdentityService.ViewDate);
                            if (!string.IsNullOrEmpty(jsInfo.HolidayName))
                            {
                                ViewModel.HolidayName = jsInfo.HolidayName;
                                ViewModel.IsHoliday = true;
                            }
                            else
                            {
                                ViewModel.HolidayName = string.Empty;
                                ViewModel.IsHoliday = false;
                            }

                            await IdentityService.SaveUserProfile();
                        
                            // The profile is already saved, but the view model's ViewDate moves
                            // only when the page asks for a refresh.
                            if (jsInfo.DoRefresh)
                            {
                                await Device.InvokeOnMainThreadAsync(() =>
                                {
                                    ViewModel.ViewDate = IdentityService.ViewDate;
                                });                            
                            }
                        }    
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Formats the header from the profile date as it stands when called, before any update.
        /// </summary>
        private void CleanHeader()
        {
            ViewModel.SelectedDate = string.Format(@"{0:d MMMM yyyy}", IdentityService.ViewDate);
            ViewModel.HolidayName = string.Empty;
            ViewModel.IsHoliday = false;            
        }
        
        /// <summary>
        /// Turns off the loading indicator once the page has loaded.
        /// </summary>
        private void WebView_OnPageFinished(object sender, EventArgs e)
        {
            ViewModel.IsIndicatorEnabled = false;
        }
        
        /// <summary>
        /// Newtonsoft keeps these lowercase property names as the JSON keys the page reads.
        /// </summary>
        private class GroupPersonObject
        {
            public string cls { get; set; }
            public Object data { get; set; }
        }
    }
}
