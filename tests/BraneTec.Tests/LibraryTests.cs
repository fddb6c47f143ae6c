/*
 * Covers the shared library's CryptFunctions and licence code without a server or phone.
 * CryptFunctions is checked for object, string and byte round trips through its encrypted forms,
 * with and without compression, its default pass phrase, encrypted hashes and SecureString
 * conversion. The licence checks sign an XML licence with a throwaway RSA certificate, validate
 * and parse it, and expect a changed or unsigned one to fail. They also expect reading the
 * embedded public key to throw.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using BraneTec.Common.core.license;
using BraneTec.Common.core.security;
using BraneTec.Common.Models;

namespace BraneTec.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// A fixed phrase that differs from the default, so data encrypted under one cannot be read
        /// under the other.
        /// </summary>
        private const string Pass = "0123456789ABCDEF0123456789ABCDEF01234567";

        [Fact]
        public void BytesAndObjectsRoundTripWithAndWithoutCompressionAndEmptyInputIsRefused()
        {
            var crypt = new CryptFunctions { PassPhrase = Pass };
            // Each round trip uses the same compression flag on both sides.
            foreach (var zip in new[] { true, false })
            {
                Assert.Equal("Ким", crypt.ObjectFromEBytes<UserContext>(crypt.BytesFromObject(new UserContext { LastName = "Ким" }, zip), zip).LastName);
                Assert.Equal("текст", crypt.StringFromEBytes(crypt.StringToEBytes("текст", zip), zip));
                Assert.Equal(new byte[] { 1, 2, 3 }, crypt.BytesFromEString(crypt.BytesToEString(new byte[] { 1, 2, 3 }, zip), zip));
            }
            // Empty input is refused with an exception for both strings and byte arrays.
            Assert.ThrowsAny<Exception>(() => crypt.StringToEString(""));
            Assert.ThrowsAny<Exception>(() => crypt.BytesToEString(Array.Empty<byte>()));
        }

        [Fact]
        public void WithoutASetPassPhraseAllShareTheDefaultOneAndABlankOneKeepsIt()
        {
            // No PassPhrase is set, so this uses the default one, which Current and a blank phrase
            // must share.
            var cipher = new CryptFunctions().StringToEString("по умолчанию");

            Assert.Equal("по умолчанию", CryptFunctions.Current.StringFromEString(cipher));
            Assert.Equal("по умолчанию", new CryptFunctions { PassPhrase = " " }.StringFromEString(cipher));
            // A different, explicitly set phrase cannot decrypt it and throws instead of returning
            // text.
            Assert.ThrowsAny<Exception>(() => new CryptFunctions { PassPhrase = Pass }.StringFromEString(cipher));
        }

        [Fact]
        public void AnEncryptedHashVerifiesUnderItsPassPhraseOnlyAndASecureStringIsSealed()
        {
            var crypt = new CryptFunctions { PassPhrase = Pass };
            var eHash = crypt.GetEHash("s3cret");

            Assert.True(crypt.VerifyEHash("s3cret", eHash));
            Assert.False(crypt.VerifyEHash("wrong", eHash));
            // The encrypted hash decrypts to a plain hash that VerifyHash accepts for the same
            // secret.
            Assert.True(crypt.VerifyHash("s3cret", crypt.StringFromEString(eHash)));
            // Current uses the default phrase, so it cannot decrypt this hash and throws rather
            // than returning false.
            Assert.ThrowsAny<Exception>(() => CryptFunctions.Current.VerifyEHash("s3cret", eHash));

            var secure = CryptFunctions.ConvertToSecureString("пароль");
            // The length counts characters, six for this word; the string comes back read-only,
            // and null is refused with ArgumentNullException.
            Assert.Equal(6, secure.Length);
            Assert.True(secure.IsReadOnly());
            Assert.Throws<ArgumentNullException>(() => CryptFunctions.ConvertToSecureString(null));
        }

        [Fact]
        public void ASignedLicenceValidatesAndParsesAChangedOrUnsignedOneDoesNotAndNoKeyIsShipped()
        {
            // A throwaway key pair: the certificate signs the document, and the public half,
            // exported as RSA XML, checks it.
            using var rsa = RSA.Create(2048);
            using var certificate = new CertificateRequest("CN=licence test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            var licence = new XmlDocument();
            licence.LoadXml("<License><CustomerName>ТОО Рассвет</CustomerName><ExpirationDate>2027-12-31</ExpirationDate>" +
                            "<MaxActiveEmployees>250</MaxActiveEmployees><MajorVersion>3</MajorVersion><BraneTec>" +
                            "<Infrastructure>true</Infrastructure><AdapterService>false</AdapterService></BraneTec></License>");
            XmlLicense.Sign(licence, certificate);
            var publicKey = rsa.ToXmlString(false);

            Assert.True(XmlLicense.ValidateSignature(licence, publicKey));
            var parsed = new TALMEVIKLicense();
            parsed.ParseLicenses(licence);
            // The expiration date is parsed to midnight of that day; the four fields are compared
            // together as one tuple.
            Assert.Equal(("ТОО Рассвет", new DateTime(2027, 12, 31), 250, 3), (parsed.CustomerName, parsed.ExpirationDate, parsed.MaxActiveEmployees, parsed.MajorVersion));
            // ContextKeeper is not in the XML, so it reads as disabled.
            Assert.Equal((true, false, false), (parsed.IsInfrastructureEnabled, parsed.IsAdapterServiceEnabled, parsed.IsContextKeeperEnabled));

            // Changing one element's text after signing must break the signature (250 becomes
            // 2500).
            licence.GetElementsByTagName("MaxActiveEmployees")[0]!.InnerText = "2500";
            Assert.False(XmlLicense.ValidateSignature(licence, publicKey));
            var unsigned = new XmlDocument();
            unsigned.LoadXml("<License><CustomerName>ТОО Рассвет</CustomerName></License>");
            Assert.False(XmlLicense.ValidateSignature(unsigned, publicKey));
            // Reading the shipped public key throws, which is what the test name means by no key
            // being shipped.
            Assert.Throws<InvalidOperationException>(() => new XmlLicensePublicKeyReader().GetXmlPublicKey());
        }
    }
}
