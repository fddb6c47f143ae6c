using System;
using System.Globalization;
using System.Web;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Identity;
using BraneTec.Common.ViewModels.reports;
using Splat;

namespace BraneTec.Tests
{
    /// <summary>
    /// Job 12: my report, the server's reports, hour-rate salary and time absence, from the dashboard and the flyout.
    /// </summary>
    [Collection("server")]
    public class ReportTests
    {
        /// <summary>
        /// The trailing newline makes a match end at the home route itself, so deeper routes such
        /// as //main/home/my_report do not match.
        /// </summary>
        private const string Home = "route: //main/home\n";
        /// <summary>
        /// Read once when the class is first used, so every test compares against the same day.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;
        private readonly ServerFixture _server;

        public ReportTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Each call starts a new phone and registers it, and the caller disposes the session.
        /// </summary>
        private PhoneSession SignedIn()
        {
            var phone = new PhoneSession(_server);
            Assert.Contains("Здравствуйте, Иван", phone.Register(_server, "Иван", "1234"));
            return phone;
        }

        [Fact]
        public void MyReportLoadsForTheViewDateAPickedDateSetsTheHeaderAndItsLinksNavigate()
        {
            using var phone = SignedIn();
            // The first day of this month: on day 17, AddDays(1 - 17) goes back 16 days to day 1.
            var first = Today.AddDays(1 - Today.Day);

            var screen = phone.Send("tap Мой отчет");
            Assert.Contains("route: //main/home/my_report", screen);
            Assert.Contains($"/Person/MyReport?timezone=Europe%2FMoscow&date={Today:yyyy-MM-dd}&selectedPerson=a0000000-0000-4000-8000-000000000001", screen);
            Assert.Contains("Петров Иван Сергеевич", screen);

            // The day is tapped by its Russian "d MMMM" label, but the header is checked in the
            // current culture's "d MMMM yyyy" form.
            Assert.Contains(first.ToString("d MMMM yyyy"), phone.Send("tap " + first.ToString("d MMMM", new CultureInfo("ru-RU"))));
            Assert.Contains(Home, phone.Send("tap \\uF060"));

            phone.Send("flyout");
            // Back on home, the flyout's own report item keeps the picked date, and the day report
            // opened next uses it as reportDate.
            Assert.Contains($"date={first:yyyy-MM-dd}", phone.Send("tap Мой Отчет"));
            screen = phone.Send("tap Отчет за день");
            Assert.Contains("route: //main/home/report_day", screen);
            Assert.Contains($"/Report/Day?reportDate={first:yyyy-MM-dd}", screen);
        }

        [Fact]
        public void AServerReportLoadsItsServiceUrlUnlocksTheOrientationAndFollowsItsPicks()
        {
            using var phone = SignedIn();
            // The first day of the previous month.
            var before = Today.AddDays(1 - Today.Day).AddMonths(-1);

            var screen = phone.Send("tap Табель за месяц");
            Assert.Contains("route: //main/home/report_month", screen);
            // A server report unlocks orientation to Sensor. Its URL escapes the agent name and
            // gives the account's backslash as %5C, and the screen line ends with the HTTP status.
            Assert.Contains("orientation: Sensor", screen);
            Assert.Contains($"/Report/Month?reportDate={Today:yyyy-MM-dd}&agentName={Uri.EscapeDataString("Петров Иван Сергеевич")}&selectedAdAccount=CORP%5Cipetrov (HTTP 200)", screen);
            Assert.Contains("Петров Иван Сергеевич", screen);

            Assert.Contains($"reportDate={before:yyyy-MM-dd}", phone.Send("tap Предыдущий месяц"));
            screen = phone.Send("tap Отчет за день");
            Assert.Contains($"/Report/Day?reportDate={before:yyyy-MM-dd}", screen);
            Assert.Contains("orientation: Sensor", screen);

            screen = phone.Send("tap Главная");
            Assert.Contains(Home, screen);
            // Going home locks Portrait again.
            Assert.Contains("orientation: Portrait", screen);
        }

        [Fact]
        public void HourRateSalarySwipesAMonthAndTheBackArrowReturnsHome()
        {
            using var phone = SignedIn();
            var next = Today.AddMonths(1);

            var screen = phone.Send("tap Заработок по часовой ставке");
            Assert.Contains("route: //main/home/hour_rate", screen);
            Assert.Contains($"/Person/HourSalaryRate/?date={Today:yyyy-MM-dd}", screen);
            Assert.Contains("Ставка: 450 ₽/ч", screen);

            Assert.Contains($"?date={next:yyyy-MM-dd}", phone.Send("swipe left"));
            phone.Send("swipe right");
            // A swipe left moves one month on and a swipe right one month back, so left, right,
            // right ends one month before today, which is next minus two months.
            Assert.Contains($"?date={next.AddMonths(-2):yyyy-MM-dd}", phone.Send("swipe right"));
            Assert.Contains(Home, phone.Send("tap \\uF060"));
        }

        [Fact]
        public void TimeAbsenceSwipesThreeDaysAndItsTodayTeamAndBackIconsWork()
        {
            using var phone = SignedIn();

            var screen = phone.Send("tap Отсутствия");
            Assert.Contains("route: //main/home/absence", screen);
            Assert.Contains($"/Person/TimeAbsence?date={Today:yyyy-MM-dd}&teams=c0000000-0000-4000-8000-000000000002", screen);
            Assert.Contains("Смирнова А. В.", screen);

            Assert.Contains($"?date={Today.AddDays(3):yyyy-MM-dd}", phone.Send("swipe left"));
            phone.Send("swipe right");
            // The same pattern moves three days per swipe: +3, back to today, then -3.
            Assert.Contains($"?date={Today.AddDays(-3):yyyy-MM-dd}", phone.Send("swipe right"));
            Assert.Contains($"?date={Today:yyyy-MM-dd}", phone.Send("tap \\uE00D"));
            Assert.Contains(Home, phone.Send("tap \\uF060"));

            phone.Send("tap Отсутствия");
            Assert.Contains("route: //main/home/team_peeker", phone.Send("tap \\uF0E8"));
        }

        /// <summary>
        /// The stub is registered in Splat's Locator before the model is built, so the model reads
        /// this identity; Splat resolves the most recent registration, so each call's stub wins.
        /// </summary>
        private static DynamicReportViewModel Report(string urlParams, Guid selectedPerson, string adAccount)
        {
            Locator.CurrentMutable.RegisterConstant<IIdentityService>(new IdentityServiceStub
            {
                ViewDate = new DateTime(2024, 3, 5),
                RouteInfo = new RouteInfo { ServiceUrl = "Report/Day", ServiceUrlParams = urlParams },
                CurrentProfile = new UserProfile
                {
                    ServiceUrls = "https://wfm.example", SelectedPerson = selectedPerson, SelectedPersonName = "Смирнова Анна",
                    SelectedAdAccount = adAccount
                }
            });
            return new DynamicReportViewModel();
        }

        [Fact]
        public void TheReportUrlCarriesTheDateAndAgentAndTheAdAccountOnlyOfASelectedPerson()
        {
            var model = Report("[day]", Guid.NewGuid(), @"CORP\asmirnova");
            model.ViewDate = new DateTime(2024, 3, 5);
            // The base is ServiceUrls joined with ServiceUrl, and ParseQueryString decodes the
            // escaped values so they compare as plain text.
            var url = new Uri(model.Url.Url);
            var query = HttpUtility.ParseQueryString(url.Query);
            Assert.Equal("https://wfm.example/Report/Day", url.GetLeftPart(UriPartial.Path));
            Assert.Equal("2024-03-05", query["reportDate"]);
            Assert.Equal("Смирнова Анна", query["agentName"]);
            Assert.Equal(@"CORP\asmirnova", query["selectedAdAccount"]);

            // Guid.Empty counts as no selected person, so selectedAdAccount is left out even
            // though an account is set.
            model = Report("[day]", Guid.Empty, @"CORP\asmirnova");
            model.ViewDate = new DateTime(2024, 3, 5);
            Assert.Null(HttpUtility.ParseQueryString(new Uri(model.Url.Url).Query)["selectedAdAccount"]);
        }

        [Fact]
        public void ServiceUrlParamsSetTheSwipeUnitWhateverTheCase()
        {
            // The bracketed token matches whatever its case; an unrecognised "[week]" falls back
            // to Day and hides go-today.
            foreach (var (urlParams, unit, today) in new[]
                     {
                         ("[DAY]", SwipeDateTimeUnitType.Day, true), ("[Month]", SwipeDateTimeUnitType.Month, true),
                         ("[year]", SwipeDateTimeUnitType.Year, true), ("[quoter]", SwipeDateTimeUnitType.Quoter, true),
                         ("[week]", SwipeDateTimeUnitType.Day, false)
                     })
            {
                var model = Report(urlParams, Guid.Empty, null);
                Assert.Equal(unit, model.SwipeDateTimeUnit);
                Assert.Equal(today, model.IsGoTodayVisible);
            }
        }
    }
}
