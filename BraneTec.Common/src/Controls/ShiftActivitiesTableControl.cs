/*
 * Lists a person's day activities as rows, one AbsoluteLayout per row stacked in this StackLayout,
 * each with a coloured square, the activity name and its HH:mm start–end range. Two bindable
 * properties drive drawing. A new PersonDay redraws the rows only while
 * IsShiftActivitiesTableVisible is true, and turning that flag on shows the control and draws the
 * current PersonDay. Turning the flag off hides the control after a 200 ms delay. Each draw clears
 * the existing rows first, so rows never pile up across redraws.
 */
using BraneTec.Common.core.events;
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using BraneTec.Common.ViewModels.person;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Splat;
using Xamarin.Forms;

namespace BraneTec.Common.Controls
{
    public class ShiftActivitiesTableControl : StackLayout
    {


        /// <summary>
        /// Fallback row width for when the control has not been laid out yet; it is fixed once, at
        /// construction.
        /// </summary>
        private double DeviceWidth { get; }

        /// <summary>
        /// Resolved from Splat's current locator each time an instance is created.
        /// </summary>
        internal GroupScheduleModel ViewModel { get; set; } = Splat.Locator.Current.GetService<GroupScheduleModel>();

        public ShiftActivitiesTableControl()
        {
            // Screen pixels divided by density give device-independent units, and 67.25% of that
            // is kept: a 1080-pixel-wide screen at density 3 gives 360 × 0.6725 = 242.1.
            DeviceWidth = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) * 0.6725;
        }

        #region Bindable properties

        public static readonly BindableProperty PersonDayProperty = BindableProperty.Create(propertyName: "PersonDay",
                                                            returnType: typeof(PersonDayTemplate),
                                                            declaringType: typeof(ShiftActivitiesTableControl),
                                                            defaultValue: default(PersonDayTemplate),
                                                            propertyChanged: PersonDayChanged);

        public PersonDayTemplate PersonDay
        {
            get => (PersonDayTemplate)GetValue(PersonDayProperty);
            set => SetValue(PersonDayProperty, value);
        }

        public static readonly BindableProperty IsShiftActivitiesTableVisibleProperty = BindableProperty.Create(propertyName: "IsShiftActivitiesTableVisible",
                                                                    returnType: typeof(bool),
                                                                    declaringType: typeof(ShiftActivitiesTableControl),
                                                                    defaultValue: default(bool),
                                                                    propertyChanged: ShiftActivitiesTableVisibilityChanged);

        public bool IsShiftActivitiesTableVisible
        {
            get =>  (bool)GetValue(IsShiftActivitiesTableVisibleProperty);
            set => SetValue(IsShiftActivitiesTableVisibleProperty, value);
        }

        #endregion

        #region static 

        /// <summary>
        /// Fires on every PersonDay change, including a change to null, but redraws only while the
        /// table is visible. While it is hidden, old rows stay until the flag turns on and draws
        /// the then-current PersonDay.
        /// </summary>
        private static async void PersonDayChanged(BindableObject src, object oldValue, object newValue)
        {
            if (((ShiftActivitiesTableControl)src).IsShiftActivitiesTableVisible)
            {
                await ((ShiftActivitiesTableControl)src).DrawShiftInfo((PersonDayTemplate)newValue);
            }
        }


        /// <summary>
        /// Turning the flag on makes the control visible before drawing, so the rows appear right
        /// away.
        /// </summary>
        private static async void ShiftActivitiesTableVisibilityChanged(BindableObject src, object oldValue, object newValue)
        {
            if ((bool)newValue)
            {
                ((ShiftActivitiesTableControl)src).IsVisible = (bool)newValue;

                await ((ShiftActivitiesTableControl)src).DrawShiftInfo(((ShiftActivitiesTableControl)src).PersonDay);
            }
            else
            {
                // After the delay, IsVisible is read back from the property rather than set to
                // false, so a flag turned on again within 200 ms keeps the control visible.
                await Task.Delay(200);
                ((ShiftActivitiesTableControl)src).IsVisible = ((ShiftActivitiesTableControl)src).IsShiftActivitiesTableVisible;
            }
        }

        /// <summary>
        /// Static, so every instance shares one event. It starts unsignalled, so a first WaitOne
        /// blocks until some caller invokes Set, and each Set releases one waiter.
        /// </summary>
        internal static AutoResetEvent MenuWait { get; } = new AutoResetEvent(false);

        #endregion

        /// <summary>
        /// All work runs synchronously on the calling thread, and an already completed task is
        /// returned.
        /// </summary>
        private Task DrawShiftInfo(PersonDayTemplate info)
        {
            if(Children.Count > 0)
            {
                Children.Clear();
            }

            // A null PersonDay or a null activity list leaves the control empty, because the rows
            // were already cleared above.
            if (info?.ActivityDay == null)
            {
                return Task.CompletedTask;
            }

            double width = Width;

            // Width reads -1 until the first layout pass, so the precomputed DeviceWidth stands in
            // for it.
            if (width.Equals(-1))
            {
                width = DeviceWidth;
            }

            // Activities whose OrderIndex is 0 are skipped, and the rest are shown in order of
            // start time.
            foreach (var item in info.ActivityDay.Where(f => f.OrderIndex != default(int)).OrderBy(o => o.StartTime))
            {
                // Any exception while building one row drops only that row, and the loop goes on
                // with the next activity.
                try
                {
                    var box = new BoxView
                    {
                        HeightRequest = 10,
                        WidthRequest = 10,
                        BackgroundColor = item.BackgroundColor.HTMLColorToColor(),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start
                    };

                    // With no layout flags set, these bounds are absolute units: the square sits
                    // at the row's left edge, 10 by 10.
                    AbsoluteLayout.SetLayoutBounds(box, new Rectangle(0.05, 0, 160, 10));

                    // With the 242.1 fallback width, the name gets 0.6 × 242.1 = 145.26 units and
                    // is cut off at the end if longer.
                    var labelName = new Label
                    {
                        Text = item.Name,
                        HeightRequest = 15,
                        WidthRequest = width * 0.6,
                        TextColor = Color.Gray,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        IsVisible = true,
                        FontSize = 10
                    };

                    // The name starts at x 20, just right of the square, and is raised 3 units to
                    // line up with it.
                    AbsoluteLayout.SetLayoutBounds(labelName, new Rectangle(20, -3, width * 0.6, 15));

                    var labelContent = new Label
                    {
                        Text = $"{item.StartTime:HH:mm} - {item.EndTime:HH:mm}",
                        HeightRequest = 15,
                        WidthRequest = width * 0.3,
                        TextColor = Color.Gray,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        IsVisible = true,
                        FontSize = 12
                    };

                    // The time range starts at x 175 with 40% of the width, so its bounds are
                    // wider than its 30% WidthRequest.
                    AbsoluteLayout.SetLayoutBounds(labelContent, new Rectangle(175, -3, width * 0.4, 15));

                    
                    Children.Add(new AbsoluteLayout
                    {
                        Children =
                        {
                            box,
                            labelName,
                            labelContent
                        },
                        BackgroundColor = Color.Azure,                     
                    });
                    
                }
                catch (Exception)
                {
                }
            }

            return Task.CompletedTask;
        }


    }

}
