/*
 * Checks the hashing library against values built separately with the platform's HashData calls,
 * so the expected results never come from the code under test. The default stored layout is hash
 * followed by salt, and head position puts the salt first. Values are rendered as base64 or hex,
 * and verification and rehashing read the salt back out of a stored value. Further tests cover
 * random salts, format conversions, enum lookups, and empty, invalid or too-short input.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.mividex.HashMe.Hashing;
using Xunit;
using ALGO = com.mividex.HashMe.Hashing.StringUtil.HASH_ALGORITM;
using ENC = com.mividex.HashMe.Hashing.StringUtil.ENCODING_TYPES;
using FMT = com.mividex.HashMe.Hashing.StringUtil.ENCRYPTION_FORMAT;
using POS = com.mividex.HashMe.Hashing.StringUtil.SALT_POSITION;

namespace com.mividex.HashMe.Tests {
    public class StringHashingTests {

        /// <summary>
        /// A fixed text and salt make every expected value repeatable; the salt is five bytes.
        /// </summary>
        const string Text = "s3cret!";
        static readonly byte[] Salt = { 0x01, 0x9A, 0x33, 0xF0, 0x7E };

        static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);
        /// <summary>
        /// Joins the parts in argument order, so argument order sets the hashed input and the
        /// stored layout.
        /// </summary>
        static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
        // hash of (text + salt) followed by the salt: the stored value at tail position, worked out apart from the library
        static byte[] TailStored(Func<byte[], byte[]> hashData) => Concat(hashData(Concat(Utf8(Text), Salt)), Salt);

        // Job 1: hash of (text + salt), then the salt when it is kept.
        [Fact]
        public void ComputeHash_HashesTextThenSalt() {
            // With no format, encoding or position arguments, ComputeHash must produce base64 of
            // the tail layout for this equality to hold.
            byte[] stored = TailStored(SHA256.HashData);
            Assert.Equal(Convert.ToBase64String(stored), StringHashing.ComputeHash(Text, ALGO.sha256, Salt));

            // Passing false as the last argument drops the salt, so the expected value is the bare
            // SHA-512 digest of UTF-16 text plus salt, in uppercase hex.
            byte[] unicodeUnkept = SHA512.HashData(Concat(Encoding.Unicode.GetBytes(Text), Salt));
            Assert.Equal(Convert.ToHexString(unicodeUnkept),
                StringHashing.ComputeHash(Text, ALGO.sha512, Salt, FMT.hex, ENC.unicode, POS.tail, false));
        }

        [Fact]
        public void HeadSalt_StoresSaltBeforeHashAndVerifies() {
            // At head position the salt leads both the hashed input and the stored value:
            // hex(salt) followed by hex(SHA-256(salt + text)).
            string expected = Convert.ToHexString(Salt) + Convert.ToHexString(SHA256.HashData(Concat(Salt, Utf8(Text))));
            string stored = StringHashing.ComputeHash(Text, ALGO.sha256, Salt, FMT.hex, ENC.utf8, POS.head, true);
            Assert.Equal(expected, stored);
            Assert.True(StringHashing.VerifyHash(Text, ALGO.sha256, stored, FMT.hex, ENC.utf8, POS.head));
            Assert.False(StringHashing.VerifyHash("s3cret?", ALGO.sha256, stored, FMT.hex, ENC.utf8, POS.head));
            // Rehashing has to take the salt from the front of the stored value to reproduce it
            // exactly.
            Assert.Equal(stored, StringHashing.hashPasswordFromSaltedPassword(Text, ALGO.sha256, stored, FMT.hex, ENC.utf8, POS.head));
        }

        [Fact]
        public void ComputeHash_Md5_HashesTextUnsalted() {
            // The expected value is 32 hex characters, one 16-byte digest, so with a null salt
            // nothing is appended even though keeping the salt is requested.
            string abc = StringHashing.ComputeHash("abc", ALGO.md5, null, FMT.hex, ENC.utf8, POS.tail, true);
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", abc);
            Assert.False(StringHashing.VerifyHash("xyz", ALGO.md5, abc, FMT.hex, ENC.utf8, POS.tail));
        }

        // Job 2
        [Fact]
        public void VerifyHash_AcceptsHashedTextOnly() {
            string stored = Convert.ToBase64String(TailStored(SHA256.HashData));
            Assert.True(StringHashing.VerifyHash(Text, ALGO.sha256, stored));
            Assert.False(StringHashing.VerifyHash("s3cret?", ALGO.sha256, stored));

            string storedHex = Convert.ToHexString(TailStored(SHA384.HashData));
            Assert.True(StringHashing.VerifyHash(Text, ALGO.sha384, storedHex, FMT.hex, ENC.utf8, POS.tail));
        }

        // Job 3
        [Fact]
        public void HashPasswordFromSaltedPassword_ReusesStoredSalt() {
            // SHA-1 digests are 20 bytes, so the salt is whatever follows them; reusing it on the
            // same text must give back the identical stored string.
            string stored = Convert.ToBase64String(TailStored(SHA1.HashData));
            Assert.Equal(stored, StringHashing.hashPasswordFromSaltedPassword(Text, ALGO.sha1, stored));

            string storedHex = Convert.ToHexString(TailStored(SHA512.HashData));
            Assert.Equal(storedHex, StringHashing.hashPasswordFromSaltedPassword(Text, ALGO.sha512, storedHex, FMT.hex, ENC.utf8, POS.tail));
        }

        // Job 4
        [Fact]
        public void GenerateRandomSalt_FourToSevenNonZeroBytes() {
            // Each salt is random, so fifty draws give the length range and the non-zero rule many
            // chances to fail.
            for (int i = 0; i < 50; i++) {
                byte[] salt = StringHashing.generateRandomSalt();
                Assert.InRange(salt.Length, 4, 7);
                Assert.DoesNotContain((byte)0, salt);
            }
        }

        // Job 5
        [Fact]
        public void FormatConversions_MatchHexBase64AndEncoding() {
            byte[] bytes = { 0x00, 0xAB, 0x10, 0xFF };
            Assert.Equal("00AB10FF", StringUtil.ToHex(bytes));
            // Lowercase hex digits are accepted on input, while ToHex above writes uppercase.
            Assert.Equal(bytes, StringUtil.FromHex("00ab10FF"));

            Assert.Equal("AKsQ/w==", StringHashing.getFormatedStringFromHash(FMT.base64, bytes, ENC.utf8));
            Assert.Equal(bytes, StringHashing.getByteArrayFromEncodedString(FMT.base64, "AKsQ/w==", ENC.utf8));
            Assert.Equal("00AB10FF", StringHashing.getFormatedStringFromHash(FMT.hex, bytes, ENC.utf8));
            Assert.Equal(bytes, StringHashing.getByteArrayFromEncodedString(FMT.hex, "00AB10FF", ENC.utf8));
            // The plain format turns bytes into text with the chosen encoding instead of hex or
            // base64, and turns text back into bytes the same way.
            Assert.Equal("hé", StringHashing.getFormatedStringFromHash(FMT.plain, Encoding.Unicode.GetBytes("hé"), ENC.unicode));
            Assert.Equal(Encoding.UTF32.GetBytes("hé"), StringHashing.getByteArrayFromEncodedString(FMT.plain, "hé", ENC.utf32));
        }

        // Job 6
        [Fact]
        public void EnumLookups_GiveMatchingEncodingAndAlgorithm() {
            // The encoders follow the enum's declaration order; the second one is big-endian
            // UTF-16 and the third is little-endian UTF-16.
            Assert.Equal(new[] { "us-ascii", "utf-16BE", "utf-16", "utf-7", "utf-8", "utf-32" },
                Enum.GetValues<ENC>().Select(e => StringUtil.getEncoder(e).WebName));
            Assert.IsAssignableFrom<MD5>(StringUtil.getHashAlgoritm(ALGO.md5));
            Assert.IsAssignableFrom<SHA1>(StringUtil.getHashAlgoritm(ALGO.sha1));
            Assert.IsAssignableFrom<SHA256>(StringUtil.getHashAlgoritm(ALGO.sha256));
            Assert.IsAssignableFrom<SHA384>(StringUtil.getHashAlgoritm(ALGO.sha384));
            Assert.IsAssignableFrom<SHA512>(StringUtil.getHashAlgoritm(ALGO.sha512));
        }

        [Fact]
        public void Hex_EmptyNullAndInvalidInput() {
            // Null and empty input give an empty string from ToHex and null from FromHex, while
            // non-hex digits throw.
            Assert.Equal("", StringUtil.ToHex(null));
            Assert.Equal("", StringUtil.ToHex(new byte[0]));
            Assert.Null(StringUtil.FromHex(null));
            Assert.Null(StringUtil.FromHex(""));
            Assert.Throws<FormatException>(() => StringUtil.FromHex("zz12"));
        }

        [Fact]
        public void StoredValueShorterThanHash_IsRejected() {
            // Thirty-one bytes is one short of a SHA-256 digest, so no hash can be split out:
            // verification fails and rehashing returns an empty string.
            string tooShort = Convert.ToBase64String(new byte[31]);
            Assert.False(StringHashing.VerifyHash(Text, ALGO.sha256, tooShort));
            Assert.Equal("", StringHashing.hashPasswordFromSaltedPassword(Text, ALGO.sha256, tooShort));
        }

        [Fact]
        public void ComputeHash_WithoutSalt_UsesRandomSalt() {
            // A null salt here makes the library pick a random one, so two runs differ, yet each
            // still verifies because its salt is stored in the value.
            string first = StringHashing.ComputeHash(Text, ALGO.sha256, null);
            string second = StringHashing.ComputeHash(Text, ALGO.sha256, null);
            Assert.NotEqual(first, second);
            Assert.True(StringHashing.VerifyHash(Text, ALGO.sha256, first));
            Assert.True(StringHashing.VerifyHash(Text, ALGO.sha256, second));
        }
    }
}
