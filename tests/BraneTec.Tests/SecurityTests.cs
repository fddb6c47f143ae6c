/*
 * Checks that CryptFunctions round-trips text and objects between two instances sharing a pass
 * phrase and fails under a different pass phrase. It also checks that password verification
 * accepts either hash kind and rejects a wrong password or a malformed hash. Finally it checks
 * that SelectedGroupPersonObject decodes Base64-wrapped JSON payloads, falling back to an
 * undefined day when none is set.
 */
using System;
using System.Text;
using BraneTec.Common.core.security;
using BraneTec.Common.Models;
using Newtonsoft.Json;

namespace BraneTec.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void EStringRoundTripsAndAWrongPassPhraseFails()
        {
            var sender = new CryptFunctions { PassPhrase = "0123456789ABCDEF0123456789ABCDEF01234567" };
            var cipher = sender.EStringFromObject(new UserContext { FirstName = "Айгерим", Pin = "1234" });

            // A separate instance with the same pass phrase decrypts it, so only the pass phrase
            // is needed, not state kept from encrypting.
            var receiver = new CryptFunctions { PassPhrase = "0123456789ABCDEF0123456789ABCDEF01234567" };
            var context = receiver.ObjectFromEString<UserContext>(cipher);
            Assert.Equal("Айгерим", context.FirstName);
            Assert.Equal("1234", context.Pin);

            // The same false flag is passed on both sides of this round trip.
            Assert.Equal("plain text", receiver.StringFromEString(sender.StringToEString("plain text", false), false));

            var stranger = new CryptFunctions { PassPhrase = "FEDCBA9876543210FEDCBA9876543210FEDCBA98" };
            // Decrypting under another pass phrase must throw rather than return an object;
            // ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => stranger.ObjectFromEString<UserContext>(cipher));

            var shortPass = new CryptFunctions { PassPhrase = "abc" }; // padded alike both ways
            Assert.Equal("plain text", shortPass.StringFromEString(shortPass.StringToEString("plain text")));
        }

        [Fact]
        public async System.Threading.Tasks.Task VerifyAcceptsBothHashKindsAndRejectsAWrongPassword()
        {
            var crypt = CryptFunctions.Current;
            var hash = crypt.GetHash("s3cret");
            var lHash = crypt.GetLHash("s3cret");

            // Verify must accept the password against the output of either GetHash or GetLHash,
            // reject a wrong password, and return false rather than throw for a string that is not
            // a hash.
            Assert.True(await crypt.Verify("s3cret", hash));
            Assert.True(await crypt.Verify("s3cret", lHash));
            Assert.False(await crypt.Verify("wrong", hash));
            Assert.False(await crypt.Verify("wrong", lHash));
            Assert.False(await crypt.Verify("s3cret", "not a hash"));
        }

        [Fact]
        public void SelectedGroupPersonObjectReadsItsBase64Payloads()
        {
            // Each payload is JSON from Newtonsoft, encoded as UTF-8 and then Base64, the form the
            // properties decode.
            string Base64(object o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));
            var team = Guid.NewGuid();
            var picked = new SelectedGroupPersonObject
            {
                personData = Base64(new PersonDayTemplate { FirstName = "Асель", ShiftCategoryShortName = "Д" }),
                scheduleData = Base64(new ScheduleDayTemplate { DayName = "Пн", IsHoliday = true }),
                hierarchy = Base64(new RennovanSelectedHierarchy { SelectedTeamCode = team })
            };

            Assert.Equal("Асель", picked.PersonDay.FirstName);
            // A decoded person day is not marked undefined.
            Assert.False(picked.PersonDay.IsUndefinedDay);
            Assert.True(picked.ScheduleDay.IsHoliday);
            Assert.Equal(team, picked.SelectedHierarchy.SelectedTeamCode);
            // With no payload set, PersonDay still returns an object, marked undefined, rather
            // than null.
            Assert.True(new SelectedGroupPersonObject().PersonDay.IsUndefinedDay);
        }
    }
}
