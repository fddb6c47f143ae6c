// Stand-in for ZXing.Net.Mobile's Forms scanner (not served by the NuGet mirror): the camera (the phone stand-in) hands it frames, which it decodes with ZXing.Net.
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        /// <summary>Null: every format.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool AutoRotate { get; set; }
        /// <summary>Milliseconds; not applied: the stand-in camera delivers single frames on request.</summary>
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
        /// <summary>Milliseconds; not applied (see InitialDelayBeforeAnalyzingFrames).</summary>
        public int DelayBetweenAnalyzingFrames { get; set; }
        /// <summary>Milliseconds; not applied (see InitialDelayBeforeAnalyzingFrames).</summary>
        public int DelayBetweenContinuousScans { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView));

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>
        /// The stand-in camera is always in focus.
        /// </summary>
        public void AutoFocus()
        {
        }

        /// <summary>
        /// Stand-in only: the camera delivers a frame's luminance (one byte a pixel, row after row, as the Y plane of
        /// an Android preview frame). Call it on the UI thread. While scanning and analysing, a code found in a format
        /// of <see cref="Options"/> becomes <see cref="Result"/>, raises <see cref="OnScanResult"/> and runs
        /// <see cref="ScanResultCommand"/> with it; the code found is returned, else null.
        /// </summary>
        public Result ProcessFrame(byte[] luminance, int width, int height)
        {
            if (!IsScanning || !IsAnalyzing) return null;

            var reader = new BarcodeReaderGeneric { AutoRotate = Options.AutoRotate };
            reader.Options.PossibleFormats = Options.PossibleFormats;
            var result = reader.Decode(new PlanarYUVLuminanceSource(luminance, width, height, 0, 0, width, height, false));
            if (result == null) return null;

            Result = result;
            OnScanResult?.Invoke(result);
            if (ScanResultCommand?.CanExecute(result) == true) ScanResultCommand.Execute(result);
            return result;
        }
    }
}
