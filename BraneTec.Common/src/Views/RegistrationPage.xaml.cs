/*
 * Runs a QR-code camera scanner for a registration screen, with the page bound to a
 * RegistrationViewModel taken from the Splat service locator. The constructor sets the scanner
 * options: QR codes only, one-second delays around frame analysis, and a resolution picker that
 * prefers the tallest camera resolution offered. OnAppearing starts the scanner and sets the view
 * model's analyzing flag, and OnDisappearing stops the scanner. Errors during setup and these
 * lifecycle events are written to the console, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XamarinForms.Navigation;
using BraneTec.Common.ViewModels;
using Splat;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using ZXing.Mobile;

namespace BraneTec.Common.Views
{
    public partial class RegistrationPage : ContentPage
    {
        private RegistrationViewModel ViewModel { get; set; } = Locator.Current.GetService<RegistrationViewModel>();
        public RegistrationPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            try
            {
                // Fallback resolution, 800 high by 600 wide, used when the camera offers no list
                // or selection throws.
                CameraResolution cameraResolution = new CameraResolution
                {
                    Height = 800,
                    Width = 600
                };

                scanner.Options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<ZXing.BarcodeFormat>
                    {
                        ZXing.BarcodeFormat.QR_CODE
                    },
                    AutoRotate = false,
                    InitialDelayBeforeAnalyzingFrames = 1000,
                    DelayBetweenAnalyzingFrames = 1000,
                    DelayBetweenContinuousScans = 1000,
                    CameraResolutionSelector = availableResolutions =>
                    {
                        try
                        {
                            if (availableResolutions is null || availableResolutions.Count <= 0)
                            {
                                return cameraResolution;
                            }

                            // Picks the first entry whose height equals the largest height; for
                            // heights 480, 1080 and 720 it returns the 1080 entry.
                            return availableResolutions.FirstOrDefault(y =>
                                y.Height == availableResolutions.Max(x => x.Height)) ?? cameraResolution;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                        // Reached only after an exception was caught above.
                        return cameraResolution;
                    }
                };
                scanner.AutoFocus();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Returns the last listed resolution in whatever order it arrives, or 800 wide by 600 high
        /// for a null or empty list.
        /// </summary>
        private CameraResolution HandleCameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions)
        {
            if (availableResolutions == null || availableResolutions.Count < 1)
                return new CameraResolution() { Width = 800, Height = 600 };

            var resolution = availableResolutions[availableResolutions.Count - 1];
            return resolution;
        }

        protected override void OnAppearing()
        {
            try
            {
                // Both scanner flags are set on every appearance, so scanning resumes when the
                // user comes back to the page.
                scanner.IsAnalyzing = true;
                scanner.IsScanning = true;
                ViewModel.IsAnalyzing = true;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                scanner.IsAnalyzing = false;
                scanner.IsScanning = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
