using System;

namespace BraneTec.Tests
{
    /// <summary>
    /// Home, schedule, group, team picker, person information and flyout, signed in, from the phone's start.
    /// </summary>
    [Collection("server")]
    public class HomeTests
    {
        private readonly ServerFixture _server;

        public HomeTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// For example, Day(1) is tomorrow in yyyy-MM-dd form, matching the date query parameter of
        /// the schedule pages.
        /// </summary>
        private static string Day(int days) => $"{DateTime.Today.AddDays(days):yyyy-MM-dd}";

        private PhoneSession SignedIn(string firstName)
        {
            var phone = new PhoneSession(_server);
            // Register returns the screen text; the home route in it shows that registration with
            // PIN 1234 ended signed in.
            Assert.Contains("route: //main/home", phone.Register(_server, firstName, "1234"));
            return phone;
        }

        [Fact]
        public void TheFrontPageTabsSwitchAndTheDashboardLinksNavigate()
        {
            using var phone = SignedIn("Иван");

            Assert.Contains("/Person/PersonInfo (HTTP 200)", phone.Send("tap Информация"));
            Assert.Contains("click: Меню", phone.Send("tap Главная"));
            var screen = phone.Send("tap Неделя");
            // The time zone appears URL-encoded (Europe%2FMoscow), and the week opens at today's
            // date.
            Assert.Contains($"/Person/Week?timezone=Europe%2FMoscow&date={Day(0)}", screen);
            Assert.Contains("Группа", screen);
        }

        [Fact]
        public void DayDatePicksReloadAndThePersonIconReturnsToOnesOwnSchedule()
        {
            using var phone = SignedIn("Иван");
            phone.Send("tap Расписание");

            var screen = phone.Send("tap Следующий день");
            // The next-day button moves the date to Day(1) and keeps selectedPerson at the
            // signed-in user's id ending in 1.
            Assert.Contains($"/Person/Day?timezone=Europe%2FMoscow&date={Day(1)}&selectedPerson=a0000000-0000-4000-8000-000000000001", screen);
            // The month tab keeps the date picked on the day view instead of returning to today.
            Assert.Contains($"date={Day(1)}", phone.Send("tap Месяц"));

            phone.Send("tap Группа");
            phone.Send("tap Смирнова А. В.");
            // After picking Смирнова in the group, the day tab requests her id ending in 2; the
            // person icon then switches back to the user's own id.
            Assert.Contains("selectedPerson=a0000000-0000-4000-8000-000000000002", phone.Send("tap День"));
            Assert.Contains("selectedPerson=a0000000-0000-4000-8000-000000000001", phone.Send("tap \\uF007"));
            phone.Send("tap Главная");
            // %5C is an encoded backslash; the daily report request carries the user's account as
            // selectedAdAccount.
            Assert.Contains("selectedAdAccount=CORP%5Cipetrov", phone.Send("tap Отчет за день"));
        }

        [Fact]
        public void PickingAPersonInTheGroupShowsTheShiftDetailsPanel()
        {
            using var phone = SignedIn("Иван");
            phone.Send("tap Расписание");
            Assert.Contains("/Person/GroupSchedule?", phone.Send("tap Группа"));

            var screen = phone.Send("tap Смирнова А. В.");
            Assert.Contains("Вечерняя смена", screen);
            Assert.Contains("13:00", screen);
            // Tapping the chevron expands the panel with the break time, and swiping down hides it
            // again.
            Assert.Contains("17:30 - 19:00", phone.Send("tap Chevron_up_88_21"));
            Assert.DoesNotContain("17:30 - 19:00", phone.Send("swipe down"));
        }

        [Fact]
        public void TeamsPickedInThePickerAreSavedAndTheGroupReloadsForThem()
        {
            using var phone = SignedIn("Иван");
            phone.Send("tap Расписание");
            phone.Send("tap Группа");

            // The filter icon opens the team picker route on top of home.
            Assert.Contains("route: //main/home/team_peeker", phone.Send("tap \\uF1DE"));
            phone.Send("tap Склад");
            var screen = phone.Send("tap \\uF058");
            // Each confirmation reloads the group with the picked team's id and a treeType, 0 for
            // the first pick and 1 for the one picked under Расположение.
            Assert.Contains("teams=c0000000-0000-4000-8000-000000000003&treeType=0", screen);
            Assert.Contains("Кузнецов О. Н.", screen);

            phone.Send("tap \\uF1DE");
            phone.Send("tap Расположение");
            phone.Send("tap Команда продаж");
            Assert.Contains("teams=d0000000-0000-4000-8000-000000000002&treeType=1", phone.Send("tap \\uF058"));
        }

        [Fact]
        public void TheFlyoutShowsTheHeaderAndTheItemsOfTheRolesAndLeadsToSettingsAndLogout()
        {
            // Анна gets neither group schedule nor report items; lines in the screen text are
            // indented two spaces and end in a newline, which the checks below rely on for exact
            // labels.
            using (var anna = SignedIn("Анна"))
            {
                var flyout = anna.Send("flyout");
                Assert.Contains("item: \\uF784 Неделя", flyout);
                Assert.DoesNotContain("Расписание Группы", flyout);
                Assert.DoesNotContain("Мой Отчет", flyout);
                var schedule = anna.Send("tap Расписание");
                Assert.Contains("  Месяц\n", schedule);
                Assert.DoesNotContain("  Группа\n", schedule);
            }

            using var phone = SignedIn("Иван");
            var screen = phone.Send("flyout");
            // Opening the flyout loads the avatar and shows the user's full name in the header.
            Assert.Contains("/Person/Avatar (HTTP 200)", screen);
            Assert.Contains("Петров Иван Сергеевич", screen);
            Assert.Contains("item: \\uF46C Расписание Группы", screen);
            Assert.Contains("/Person/Month?", phone.Send("tap Месяц"));

            phone.Send("flyout");
            Assert.Contains("/Profile/PersonProfile (HTTP 200)", phone.Send("tap Настройки"));
            // The back icon on the settings page returns to the home route.
            Assert.Contains("route: //main/home", phone.Send("tap \\uF060"));

            phone.Send("flyout");
            // After logout the screen shows the first name followed by a comma.
            Assert.Contains("Иван, ", phone.Send("tap Выход"));
        }
    }
}
