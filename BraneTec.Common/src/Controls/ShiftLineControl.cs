/*
 * Draws a person's shift as one horizontal bar, in which each activity is a coloured Frame placed
 * and sized by its share of the shift time, scaled to the control's current width. It redraws when
 * PersonDay changes and, through the SizeChanged handler, when the control is resized. Each redraw
 * replaces the previous container.
 */
using BraneTec.Common.core.extensions;
using BraneTec.Common.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneTec.Common.Controls
{
    public class ShiftLineControl : StackLayout
    {
        public ShiftLineControl()
        {
            // The boxes are placed by the control's width: they are drawn again once it is laid out or resized.
            SizeChanged += async (sender, args) => await DrawShiftInfo(PersonDay);
        }

        public static readonly BindableProperty PersonDayProperty = BindableProperty.Create(propertyName: "PersonDay",
                                                            returnType: typeof(PersonDayTemplate),
                                                            declaringType: typeof(ShiftLineControl),
                                                            defaultValue: default(PersonDayTemplate),
                                                            propertyChanged: PersonDayChanged);

        public PersonDayTemplate PersonDay
        {
            get => (PersonDayTemplate)GetValue(PersonDayProperty);
            set => SetValue(PersonDayProperty, value);
        }


        private static async void PersonDayChanged(BindableObject src, object oldValue, object newValue)
        {
            await ((ShiftLineControl)src).DrawShiftInfo((PersonDayTemplate)newValue);
        }

        private Task DrawShiftInfo(PersonDayTemplate info)
        {
            // Clearing first keeps repeated size and PersonDay redraws from stacking several bars.
            this.Children.Clear();

            if (info?.ActivityDay == null)
            {
                return Task.CompletedTask;
            }

            var container = new AbsoluteLayout();

            // Shift length in minutes; every position and width below is a fraction of it.
            var total = (info.ShiftEndTime - info.ShiftStartTime).TotalMinutes;


            // Unlike the table control, every activity is drawn, in order of start time. Where
            // activities overlap, later frames draw over earlier ones.
            foreach (var item in info.ActivityDay.OrderBy(o => o.StartTime))
            {
                try
                {
                    var box = new Frame
                    {
                         BackgroundColor = item.BackgroundColor.HTMLColorToColor(),
                         HasShadow = false
                    };

                    // Fractions are rounded to three decimals before scaling. For a shift from
                    // 08:00 to 16:00 (480 minutes), an activity from 10:00 to 11:00 on a
                    // 300-unit-wide control gets start 0.25 × 300 = 75 and width 0.125 × 300 =
                    // 37.5.
                    var start = Math.Round((item.StartTime - info.ShiftStartTime).TotalMinutes / total, 3, MidpointRounding.AwayFromZero) * this.Width;
                    var width = Math.Round((item.EndTime - item.StartTime).TotalMinutes / total, 3, MidpointRounding.AwayFromZero) * this.Width;

                    // Each frame is 20 units tall at the top of the container.
                    AbsoluteLayout.SetLayoutBounds(box, new Rectangle(start, 0, width, 20));

                    container.Children.Add(box);
                }
                catch (Exception)
                {
                }
            };


            this.Children.Add(container);

            return Task.CompletedTask;
        }
    }
}
