using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Data;

namespace BraneTec.Tests
{
    /// <summary>
    /// Job 9: push messages stored, counted, listed and opened, typed into the phone stand-in.
    /// </summary>
    [Collection("server")]
    public class NotificationTests
    {
        private readonly ServerFixture _server;

        public NotificationTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Doubled braces give literal JSON braces; the description is the title plus a full stop,
        /// so a notification reads "title | title.", and the push starts and ends on the given day.
        /// </summary>
        private static string Push(string key, Guid id, string title, DateTime day) =>
            $"push {key} {{\"MessageId\":\"{id}\",\"Title\":\"{title}\",\"Description\":\"{title}.\"," +
            $"\"ScheduleStartDate\":\"{day:yyyy-MM-dd}\",\"ScheduleEndDate\":\"{day:yyyy-MM-dd}\"}}";

        /// <summary>
        /// The word after "Загружено в"; an empty string when the screen has no load time.
        /// </summary>
        private static string Loaded(string screen) => Regex.Match(screen, @"Загружено в (\S+)").Groups[1].Value;

        /// <summary>The bell tab's badge: the count, in bold, or empty when hidden; null off the front page.</summary>
        private static string Badge(string screen) =>
            Regex.Match(screen, @"\\uF0F3\n(?:  (.+)\n)?  Оповещения") is { Success: true } m ? m.Groups[1].Value : null;

        [Fact]
        public void APushIsPostedCountedAndReloadsTheDayViewOnlyWhenItTouchesItsDay()
        {
            using var phone = new PhoneSession(_server);
            phone.Register(_server, "Иван", "1234");
            // Must not be empty, or the later equal and not-equal checks would compare empty
            // strings.
            var loaded = Loaded(phone.Send("tap День"));
            Assert.NotEmpty(loaded);

            // Five days ahead is outside the day view, so the push is notified and counted but the
            // view keeps its load time.
            var screen = phone.Send(Push("PersonAssignmentPushInfo", Guid.NewGuid(), "Смена позже", DateTime.Today.AddDays(5)));
            Assert.Contains("notification: Смена позже | Смена позже.", screen);
            Assert.Equal("1 (bold)", Badge(screen));
            Assert.Equal(loaded, Loaded(screen));

            // A push for today touches the day shown, so the view reloads and the unread count
            // reaches 2.
            screen = phone.Send(Push("WorkflowControlSetPushEvent", Guid.NewGuid(), "Смена сегодня", DateTime.Today));
            Assert.Equal("2 (bold)", Badge(screen));
            Assert.NotEqual(loaded, Loaded(screen));
        }

        [Fact]
        public void TheWeekAndMonthViewsReloadOnlyForPushesInTheirRange()
        {
            using var phone = new PhoneSession(_server);
            phone.Register(_server, "Иван", "1234");
            phone.Send("tap Расписание");
            // 14 days lies outside the week and 45 days outside the month, while today lies inside
            // both.
            foreach (var (tab, away) in new[] { ("Неделя", 14), ("Месяц", 45) })
            {
                var loaded = Loaded(phone.Send("tap " + tab));
                var screen = phone.Send(Push("PersonAssignmentPushInfo", Guid.NewGuid(), tab + " позже", DateTime.Today.AddDays(away)));
                Assert.Equal(loaded, Loaded(screen));
                screen = phone.Send(Push("PersonAssignmentPushInfo", Guid.NewGuid(), tab + " сегодня", DateTime.Today));
                Assert.NotEqual(loaded, Loaded(screen));
            }
        }

        [Fact]
        public void TheBellListsEventsNewestFirstUnreadInBoldAndATapReadsOneAndOpensItsDay()
        {
            using var phone = new PhoneSession(_server);
            phone.Register(_server, "Иван", "1234");
            // The ids are fixed so the second message can be pushed again with the same id later.
            var older = new Guid("ffffffff-0000-4000-8000-000000000001");
            var day = DateTime.Today.AddDays(2);
            phone.Send(Push("WorkflowControlSetPushEvent", older, "Первое", day));
            phone.Send(Push("PersonAssignmentPushInfo", new Guid("00000000-0000-4000-8000-000000000002"), "Второе", day.AddDays(1)));

            var screen = phone.Send("tap Оповещения");
            Assert.Equal("2 (bold)", Badge(screen));
            // The message posted last is listed first, and both are unread; [\s\S]* lets the match
            // span lines.
            Assert.Matches(@"Второе \(bold\)[\s\S]*Первое \(bold\)", screen);

            // Tapping a message opens the day view at its start date and marks it read, so the
            // badge drops to 1.
            screen = phone.Send("tap Первое");
            Assert.Contains($"/Person/Day?timezone=Europe%2FMoscow&date={day:yyyy-MM-dd}", screen);
            Assert.Equal("1 (bold)", Badge(screen));

            // the same message again: still stored once, and still read
            phone.Send(Push("WorkflowControlSetPushEvent", older, "Первое", day));
            screen = phone.Send("tap Оповещения");
            Assert.Equal("1 (bold)", Badge(screen));
            // Exactly one line reads "Первое" without "(bold)", so the repeat neither added a copy
            // nor made it unread again.
            Assert.Single(Regex.Matches(screen, "^  Первое$", RegexOptions.Multiline));

            phone.Send("tap Второе");
            // Once both are read, the badge is empty, which Badge returns when the count is
            // hidden.
            Assert.Equal("", Badge(phone.Send("tap Оповещения")));
        }

        [Fact]
        public void OpeningTheNotificationLoadsTheAppAtItsDay()
        {
            using var phone = new PhoneSession(_server);
            phone.Register(_server, "Иван", "1234");
            var day = DateTime.Today.AddDays(4);
            phone.Send(Push("PersonAssignmentPushInfo", Guid.NewGuid(), "Смена изменена", day));

            // Opening from the notification lands on home with the day view at the push's date,
            // and no new notification appears.
            var screen = phone.Send("open");
            Assert.Contains("route: //main/home", screen);
            Assert.Contains($"/Person/Day?timezone=Europe%2FMoscow&date={day:yyyy-MM-dd}", screen);
            Assert.DoesNotContain("notification:", screen);
        }

        [Fact]
        public void OnlyTheKnownKeysWithATitleMakeANotification()
        {
            using var phone = new PhoneSession(_server);

            // An unknown key makes no notification, and neither does a known key whose JSON has no
            // title; PersonActivityTrigger is known.
            Assert.DoesNotContain("notification:", phone.Send(Push("ShiftSwapPushInfo", Guid.NewGuid(), "Обмен", DateTime.Today)));
            Assert.DoesNotContain("notification:", phone.Send($"push PersonAssignmentPushInfo {{\"MessageId\":\"{Guid.NewGuid()}\"}}"));
            Assert.Contains("notification: Активность | Активность.",
                phone.Send(Push("PersonActivityTrigger", Guid.NewGuid(), "Активность", DateTime.Today)));
        }

        [Fact]
        public async Task SavingAnEventDropsThoseOlderThanSevenDaysAndOnlyUnreadOnesCount()
        {
            // .NET on Linux resolves the local application data folder from XDG_DATA_HOME, so this
            // is set to a new temporary folder before LocalDb is created.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("wfm-events-").FullName);
            var db = new LocalDb();
            // Status true marks an unread event; InsertDate is set the given number of days back
            // in UTC.
            EventInfo Event(int daysAgo, bool unread) =>
                new() { EventId = Guid.NewGuid(), InsertDate = DateTime.UtcNow.AddDays(-daysAgo), Status = unread };
            var old = Event(8, true);
            var recent = Event(6, true);

            // Eight days old is past the seven-day limit and six is within it; each save removes
            // events older than the limit.
            await db.SaveEventAsync(old);
            await db.SaveEventAsync(recent);
            await db.SaveEventAsync(Event(0, false));

            Assert.Null(await db.GetEventAsync(old.EventId));
            Assert.NotNull(await db.GetEventAsync(recent.EventId));
            // Only the six-day event counts: the newest one is read and the eight-day one has been
            // removed.
            Assert.Equal(1, await db.GetEventCounterAsync());
        }
    }
}
