/*
 * Exercises the symmetric ciphers, hashes and text parsers with round trips and fixed expected
 * outputs. Several checks encrypt with one helper and decrypt with another, so the helpers must
 * agree on key handling and output format. The failure cases check what each helper returns
 * instead of throwing.
 */
using System;
using System.Text;
using Branebex.Common.Linq;
using Branebex.Common.Utility;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Branebex.Common.Tests
{
    public class CryptoTests
    {
        private const string Fox = "The quick brown fox jumps over the lazy dog";

        [Fact]
        public void AesDesRoundTripsAndReturnsBadInput()
        {
            // The key is longer than eight characters, yet decrypting with just its first eight
            // succeeds, so only the leading eight characters take part; a three-character key
            // raises ArgumentException or a subtype.
            var secret = AES.EncryptDES("明文 text", "12345678abc");
            Assert.NotEqual("明文 text", secret);
            Assert.Equal("明文 text", AES.DecryptDES(secret, "12345678"));
            Assert.ThrowsAny<ArgumentException>(() => AES.EncryptDES("short", "key"));
            // Text that isn't Base64 comes back unchanged rather than as an error.
            Assert.Equal("not base64!", AES.DecryptDES("not base64!", "12345678"));
        }

        [Fact]
        public void DesAccessorsRoundTripAndDecodeTokens()
        {
            // Both namespaces register their accessor in one collection, and text encrypted by one
            // decrypts with the other, so the two must stay in step.
            var services = new ServiceCollection();
            DES.DESHelper.UseBranebexDes(services);
            Encoder.DES.DESHelper.UseBranebexDes(services);
            var provider = services.BuildServiceProvider();
            var first = provider.GetService<DES.IDesAccessor>();
            var second = provider.GetService<Encoder.DES.IDesAccessor>();
            var key = Encoding.UTF8.GetBytes("abcdefgh");

            Assert.Equal("data|1", first.Decrypt(second.Encrypt("data|1", key, key), key, key));
            // Undecodable input gives an empty string; five bytes are not a whole 8-byte DES
            // block, and that also gives an empty string.
            Assert.Equal("", first.Decrypt("garbage", key, key));
            Assert.Equal("", second.Decrypt(Convert.ToBase64String(new byte[5]), key, key));

            // The token's first key is the time formatted as MMmmHHss, here "03090711" (month 03,
            // minute 09, hour 07, second 11), eight bytes; DeDesToken has to rebuild it from tm
            // alone.
            var tm = new DateTime(2024, 3, 5, 7, 9, 11);
            var token = first.Encrypt("user", Encoding.UTF8.GetBytes(tm.ToString("MMmmHHss")), key);
            Assert.Equal("user", first.DeDesToken(new DES.DesModel { token = token, tm = tm }));
            Assert.Equal("user", second.DeDesToken(new Encoder.DES.DesModel { token = token, tm = tm }));
        }

        [Fact]
        public void HashesMatchKnownVectors()
        {
            // The SHA-1 variants return Base64, the SHA-256 one lowercase hex, and MD5 32
            // lowercase hex characters.
            Assert.Equal("3nybhbi3iqa8ino29wqQcBydtNk=", HmacSHA1.HMACSHA1Encoder.Encode("key", Fox));
            Assert.Equal("3nybhbi3iqa8ino29wqQcBydtNk=", Encoder.HmacSHA1.HMACSHA1Encoder.Encode("key", Fox));
            Assert.Equal("f7bc83f430538424b13298e6aa6fb143ef4d59a14946175997479dbc2d1a3cd8", Encoder.HmacSHA256.HMACSHA256Encoder.Encode("key", Fox));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", StringEx.MD5("abc"));
        }

        [Fact]
        public void FunctionDesRoundTrips()
        {
            // Output is uppercase hex; "00112233" is four bytes, less than a DES block, so
            // decrypting it yields an empty string.
            var hex = Function.DESEncrypt("order-42");
            Assert.Matches("^[0-9A-F]+$", hex);
            Assert.Equal("order-42", Function.DESDecrypt(hex));
            Assert.Equal("", Function.DESDecrypt("00112233"));
        }

        [Fact]
        public void ParsersConvertText()
        {
            Assert.Equal(42, "42".ParseTo<int>());
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), "0f8fad5b-d9cb-469f-a165-70867728950e".ParseTo<Guid>());
            // ParseTo throws NotSupportedException for a type it has no parser for, while
            // ParseStrTo gives null for unparsable or null text.
            Assert.Throws<NotSupportedException>(() => "x".ParseTo<Uri>());
            Assert.True("3.5".TryParseTo(out decimal d));
            Assert.Equal(3.5m, d);
            Assert.False("x".TryParseTo(out int _));
            Assert.Equal(true, "true".ParseStrTo<bool>());
            Assert.Null("x".ParseStrTo<int>());
            Assert.Null(((string)null).ParseStrTo<int>());

            // ConvertLinqData trims before parsing and turns blank text into null; ParseToType
            // parses to the underlying type of a nullable target, so the boxed result equals 12L.
            Assert.Equal(7, " 7 ".ConvertLinqData<int>());
            Assert.Null("  ".ConvertLinqData<int>());
            Assert.Equal(12L, " 12 ".ParseToType(typeof(long?)));
            Assert.Equal(new DateTime(2024, 1, 2), "2024-01-02".ParseToType(typeof(DateTime)));
        }
    }
}
