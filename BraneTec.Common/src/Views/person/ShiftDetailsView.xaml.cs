/*
 * A collapsible panel whose height animates between one eighth and one quarter of the view model's
 * DefaultWebViewHeight as its open flag flips by swipe or tap. Setting the flag copies it into the
 * view model, starts a 300 ms animation, then waits off the UI thread for the animation's
 * completion signal before swapping the arrow icons on the main thread.
 */
using BraneTec.Common.ViewModels.person;
using Splat;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShiftDetailsView : ContentView
    {
        GroupScheduleModel ViewModel { get; set; } = Locator.Current.GetService<GroupScheduleModel>();

        /// <summary>
        /// Set by SlideCompleted when an animation ends; as an auto-reset event, each wait consumes
        /// one signal, and being static it is shared by every instance.
        /// </summary>
        static AutoResetEvent MenuWait { get; } = new AutoResetEvent(false);

        public ShiftDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On change, the new value is copied straight into HeightRequest.
        /// </summary>
        public static readonly BindableProperty DefaultHeightProperty = BindableProperty.Create(nameof(DefaultHeight), typeof(double), typeof(ShiftDetailsView), null, BindingMode.TwoWay, null, DefaultHeightChanged);
        public double DefaultHeight
        {
            get => (double)GetValue(DefaultHeightProperty);
            set => SetValue(DefaultHeightProperty, value);
        }

        private double DefaultWebViewHeight => ViewModel.DefaultWebViewHeight;

        public static readonly BindableProperty IsShiftDetailsOpenedProperty = BindableProperty.Create(nameof(IsShiftDetailsOpened), typeof(bool), typeof(ShiftDetailsView), null, BindingMode.TwoWay, null, ShiftDetailsViewOpenClose);
        public bool IsShiftDetailsOpened
        {
            get => (bool)GetValue(IsShiftDetailsOpenedProperty);
            set => SetValue(IsShiftDetailsOpenedProperty, value);
        }

        private static void DefaultHeightChanged(BindableObject src, object oldValue, object newValue)
        {
            (src as ShiftDetailsView).HeightRequest = (double)newValue;
        }

        /// <summary>
        /// With DefaultWebViewHeight of 800, opening animates the height from 100 to 200 and
        /// closing animates it from 200 back to 100.
        /// </summary>
        private static async void ShiftDetailsViewOpenClose(BindableObject src, object oldValue, object newValue)
        {
            (src as ShiftDetailsView).ViewModel.IsDetailViewExpanded = (bool)newValue;
            if ((Boolean)newValue)
            {
                new Animation(v => (src as VisualElement).HeightRequest = v, (src as ShiftDetailsView).DefaultWebViewHeight / 8, (src as ShiftDetailsView).DefaultWebViewHeight / 4, Easing.SinInOut).Commit((src as ShiftDetailsView), "a", 16, 300, null, SlideCompleted);
            }
            else
            {
                new Animation(v => (src as VisualElement).HeightRequest = v, (src as ShiftDetailsView).DefaultWebViewHeight / 4, (src as ShiftDetailsView).DefaultWebViewHeight / 8, Easing.SinInOut).Commit((src as ShiftDetailsView), "a", 16, 300, null, SlideCompleted);
            }

            // Waiting on a worker thread keeps the UI thread free to run the animation; the 5000
            // ms timeout bounds the wait if no signal comes.
            await Task.Run(() =>
            {
                MenuWait.WaitOne(5000);
                // Controls are changed on the main thread; the up arrow shows once the panel has
                // closed, and the down arrow shows once it has opened.
                Device.BeginInvokeOnMainThread(() =>
                {
                    (src as ShiftDetailsView).DetailsViewArrowUp.IsVisible = (Boolean)oldValue;
                    (src as ShiftDetailsView).DetailsViewArrowDown.IsVisible = (Boolean)newValue;
                });
            });
        }

        private static void SlideCompleted(double time, bool result)
        {
            MenuWait.Set();
        }

        private void SwipeGestureRecognizer_OnSwipedEvent(object sender, SwipedEventArgs e)
        {
            // Other directions are ignored.
            switch (e.Direction)
            {
                case SwipeDirection.Up:
                    IsShiftDetailsOpened = true;
                    break;
                case SwipeDirection.Down:
                    IsShiftDetailsOpened = false;
                    break;
            }
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            IsShiftDetailsOpened = !IsShiftDetailsOpened;
        }
    }
}
