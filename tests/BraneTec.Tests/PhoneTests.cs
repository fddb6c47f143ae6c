using System.IO;

namespace BraneTec.Tests
{
    /// <summary>
    /// xUnit builds one ServerFixture for every class tagged with the "server" collection and
    /// disposes it after the last of them; classes in one collection run one after another, not in
    /// parallel.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// The jobs from the phone's start, typed into the phone stand-in against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class PhoneTests
    {
        private readonly ServerFixture _server;

        public PhoneTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void StartShowsTheWelcomeWithADisabledKeypadAndTheQrButtonOpensRegistration()
        {
            using var phone = new PhoneSession(_server);

            var screen = phone.Send("screen");
            Assert.Contains("route: //login", screen);
            Assert.Contains("Добро пожаловать!", screen);
            Assert.Contains("Выполните регистрацию", screen);
            Assert.Contains("[1] (disabled)", screen);
            // While the keypad is disabled, a digit tap must not add a masked asterisk to the PIN
            // display.
            Assert.DoesNotContain("*", phone.Send("tap 1"));

            Assert.Contains("route: //login/registration", phone.Send("tap qr_scan_black_32_32.png"));
            Assert.Contains("Добро пожаловать!", phone.Send("back"));
        }

        [Fact]
        public void RegistrationByQrAndNewPinOpensTheDashboard()
        {
            using var phone = new PhoneSession(_server);
            phone.Send("tap qr_scan_black_32_32.png");
            var screen = phone.Send("scan " + _server.Qr("Иван"));
            Assert.Contains("route: //login", screen);
            Assert.Contains("Иван, ", screen);
            Assert.Contains("Введите новый PIN - код", screen);

            // Two digits go in and B is tapped. The regex counts lines that are exactly two spaces
            // and an asterisk, so a single match shows that B removed the last digit: "19" becomes
            // "1".
            phone.EnterPin("19");
            screen = phone.Send("tap B");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, @"^  \*$", System.Text.RegularExpressions.RegexOptions.Multiline));
            // The remaining "1" plus "234" makes the PIN 1234. The dashboard greeting can appear
            // after the phone's wait, so Until reads the screen again.
            screen = phone.Until("Здравствуйте, Иван", phone.EnterPin("234"));

            Assert.Contains("route: //main/home", screen);
            Assert.Contains("/Dashboard/Home?timezone=Europe%2FMoscow", screen);
            Assert.Contains("Здравствуйте, Иван", screen);
            Assert.Contains("status bar: #858295", screen);
            // The local database lands in the session's data folder because that folder is passed
            // to the phone as XDG_DATA_HOME.
            Assert.True(File.Exists(Path.Combine(phone.DataFolder, "LocalDb.db3")));
        }

        [Fact]
        public void AGarbledQrLeavesTheUserOnRegistration()
        {
            using var phone = new PhoneSession(_server);
            phone.Send("tap qr_scan_black_32_32.png");

            // Neither a long run of one letter nor a short string is accepted as a QR, so the
            // route stays on registration.
            var screen = phone.Send("scan " + new string('A', 120));
            Assert.Contains("route: //login/registration", screen);
            Assert.Contains("route: //login/registration", phone.Send("scan short"));
        }

        [Fact]
        public void ALaterStartGreetsTheUserAndTheRightPinSignsIn()
        {
            string folder;
            // Leaving this block disposes the first session, which sends quit, so the second
            // process reads the stored registration from the same folder.
            using (var first = new PhoneSession(_server))
            {
                first.Register(_server, "Анна", "2468");
                folder = first.DataFolder;
            }

            using var phone = new PhoneSession(_server, folder);
            var screen = phone.Send("screen");
            Assert.Contains("Анна, ", screen);
            Assert.Contains("Введите  PIN - код", screen);

            screen = phone.Until("route: //main/home", phone.EnterPin("2468"));
            Assert.Contains("route: //main/home", screen);
            Assert.Contains("Здравствуйте, Анна", screen);
        }

        [Fact]
        public void AWrongPinShowsTheToastAndAFreshKeypad()
        {
            using var phone = new PhoneSession(_server);
            phone.Register(_server, "Олег", "1357");
            var folder = phone.DataFolder;
            // The explicit Dispose makes the phone quit before the later session opens the same
            // folder. The using declaration disposes it again at the end, and the HasExited check
            // then skips a second quit.
            phone.Dispose();

            using var later = new PhoneSession(_server, folder);
            // 1111 is not the registered PIN, so a toast is expected; Until waits for it.
            var screen = later.Until("toast:", later.EnterPin("1111"));
            Assert.Contains("route: //login", screen);
            Assert.Contains("toast: Введен неверный PIN - код", screen);
            // No masked digit remains after the toast, so the keypad was cleared.
            Assert.DoesNotContain("  *", screen);
        }

        [Fact]
        public void WithTheNetworkOffThePinPageSaysTheNetworkIsUnreachable()
        {
            using var phone = new PhoneSession(_server);

            // With the network off, the unreachable message replaces the registration prompt;
            // turning it back on restores the prompt.
            var screen = phone.Send("net off");
            Assert.Contains("Сеть недоступна", screen);
            Assert.DoesNotContain("Выполните регистрацию", screen);

            Assert.Contains("Выполните регистрацию", phone.Send("net on"));
        }

        [Fact]
        public void APageThatCannotBeReachedSendsTheAppBackToThePinPage()
        {
            // A private server is started because this test stops it partway through, and the
            // shared fixture has to stay up for the rest of the collection.
            var server = new ServerFixture();
            using var phone = new PhoneSession(server);
            Assert.Contains("Здравствуйте, Иван", phone.Register(server, "Иван", "4321"));

            Assert.Contains("Следующий день", phone.Send("tap День"));
            server.Dispose();
            // Once the server is gone the next page cannot load, and the app falls back to the PIN
            // page, still greeting the registered person.
            var screen = phone.Send("tap Следующий день");
            Assert.Contains("route: //login", screen);
            Assert.Contains("Иван, ", screen);
        }
    }
}
