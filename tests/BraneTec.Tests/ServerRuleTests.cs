/*
 * Drives one identity stub through registration and sign-in against a shared server fixture,
 * checking status codes, authentication state and the token. The fixture's QR payload is decrypted
 * with the default CryptFunctions and split on '|' into person code, first name, last name and
 * service URLs, which fill each UserContext. The stub keeps its state across calls, so the steps
 * must run in this order.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BraneTec.Common.core.security;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Data;
using BraneTec.Common.Services.Identity;
using Splat;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraneTec.Tests
{
    /// <summary>
    /// The identity service against the server stand-in: the thumbprint as pass phrase, the answers in WsReturnInfo.
    /// </summary>
    [Collection("server")]
    public class ServerRuleTests
    {
        private readonly ServerFixture _server;

        public ServerRuleTests(ServerFixture server)
        {
            _server = server;
            // XDG_DATA_HOME points at a fresh temp directory for each test instance, and since the
            // variable is process-wide, test parallelization is turned off.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("wfm-identity-").FullName);
            Locator.CurrentMutable.RegisterLazySingleton<IDatabaseService>(() => new LocalDb());
        }

        [Fact]
        public async Task RegistrationAndSignInEncryptWithTheThumbprintAndMapTheAnswers()
        {
            var parts = CryptFunctions.Current.StringFromEString(_server.Qr("Иван")).Split('|');
            UserContext Context(string pin, Guid person) => new()
            {
                PersonCode = person, FirstName = parts[1], LastName = parts[2], ServiceUrls = parts[3], Pin = pin
            };
            var identity = new IdentityServiceStub();

            var answer = await identity.Registry(Context("5678", Guid.Parse(parts[0])));
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.True(identity.IsAuthenticated);
            Assert.Equal("Петров", identity.UserIdentity.PersonIdentity.last_name);
            var thumbprint = X509Certificate2.CreateFromPem(File.ReadAllText(_server.CertFile)).Thumbprint;
            // The token decrypts back to the thumbprint itself when the server certificate's
            // thumbprint is used as the pass phrase.
            Assert.Equal(thumbprint, new CryptFunctions { PassPhrase = thumbprint }.StringFromEString(identity.Token));

            // A pin other than the registered "5678" gets 401 and clears the authenticated state.
            answer = await identity.SignIn(Context("0000", Guid.Parse(parts[0])));
            Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
            Assert.Equal("Отказ в доступе", answer.ReasonPhrase);
            Assert.False(identity.IsAuthenticated);

            Assert.Equal(HttpStatusCode.OK, (await identity.SignIn(Context("5678", Guid.Parse(parts[0])))).StatusCode);
            // Registering under a person code the QR payload did not carry is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, (await identity.Registry(Context("5678", Guid.NewGuid()))).StatusCode);
        }
    }
}
