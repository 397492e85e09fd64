using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace com.mividex.HashMe.Hashing {
    /// <summary>
    /// 
    /// Class access: public static
    /// 
    /// Description: Holds constants for various encoding methods, salting methods and finally (but not always used) 
    /// the hashing algorithms used. Additionally contains utility methods for most of the above  
    /// 
    /// </summary>
    public static class StringUtil {

        /// <summary>
        /// Salt position in a salted hash. This is not database vendor specific, please review your database documentation
        /// for the location where they store the salt with a salted hash and adjust your salt position enum accordingly.
        /// </summary>
        public enum SALT_POSITION { tail = 0, head };

        /// <summary>
        /// String encodings you may or may not need to use.
        /// </summary>
        public enum ENCODING_TYPES { ascii = 0, bigEndianUnicode, unicode, utf7, utf8, utf32};

        /// <summary>
        /// Hash encryption format enumeration
        /// </summary>
        public enum ENCRYPTION_FORMAT { base64 = 0, hex, plain};

        /// <summary>
        /// Available hashing algorithms for use.
        /// </summary>
        public enum HASH_ALGORITM { sha1 = 160, sha256 = 256, sha384 = 384, sha512 = 512,  md5 = 128};

        /// <summary>
        /// gets an encoding object from our enumeration type
        /// </summary>
        public static Encoding getEncoder(ENCODING_TYPES type) {

            switch (type) {
                case ENCODING_TYPES.ascii:
                    return System.Text.Encoding.ASCII;
                case ENCODING_TYPES.bigEndianUnicode:
                    return System.Text.Encoding.BigEndianUnicode;
                case ENCODING_TYPES.unicode:
                    return System.Text.Encoding.Unicode;
                case ENCODING_TYPES.utf32:
                    return System.Text.Encoding.UTF32;
                case ENCODING_TYPES.utf7:
                    return System.Text.Encoding.UTF7;
                case ENCODING_TYPES.utf8:
                    return System.Text.Encoding.UTF8;
                default:
                    // Values outside the enum fall back to UTF-8.
                    return System.Text.Encoding.UTF8;
            }
        }

        /// <summary>
        /// Gets hashing algorithms
        /// </summary>
        public static HashAlgorithm getHashAlgoritm(HASH_ALGORITM ha) {
            // A new instance is created on every call, so the caller owns it and must dispose it.
            switch (ha) {
                case HASH_ALGORITM.md5:
                    return new System.Security.Cryptography.MD5CryptoServiceProvider();
                case HASH_ALGORITM.sha1:
                    return new System.Security.Cryptography.SHA1Managed();
                case HASH_ALGORITM.sha256:
                    return new System.Security.Cryptography.SHA256Managed();
                case HASH_ALGORITM.sha384:
                    return new System.Security.Cryptography.SHA384Managed();
                case HASH_ALGORITM.sha512:
                    return new System.Security.Cryptography.SHA512Managed();
                default:
                    // Values outside the enum fall back to MD5.
                    return new System.Security.Cryptography.MD5CryptoServiceProvider();
            }
        }

        /// <summary>
        /// Converts a byte array to a hexidecimal string representation.
        /// </summary>
        /// <param name="ba">Byte array to be converted</param>
        /// <returns>Converts a byte array into a Hexadecimal formatted string</returns>
        public static string ToHex(byte[] ba) {

            // Null and empty input both map to an empty string, not null.
            if ((ba == null) || (ba.Length == 0)) {
                return "";
            }

            // Every byte becomes two uppercase hex digits, e.g. 0x0A gives "0A", so the capacity
            // is exact.
            StringBuilder hex = new StringBuilder(ba.Length * 2);

            foreach (byte b in ba)

                hex.Append(String.Format("{0:X2}", b));

            return hex.ToString();

        }

        /// <summary>
        /// Converts a hex encoded string into a byte[] of equivalent values and returns the resulting byte[]
        /// </summary>
        /// <param name="hexEncoded">hex encoded string</param>
        /// <returns>byte[]</returns>
        public static byte[] FromHex(string hexEncoded) {

            // Empty or null input yields null, which VerifyHash treats as a failed match.
            if ((hexEncoded == null) || (hexEncoded.Length == 0)) {
                return null;
            }

            try {
                int l = hexEncoded.Length / 2;
                byte[] b = new byte[l];

                // Reads two characters per byte; with an odd length the last character is dropped,
                // e.g. "ABC" gives the single byte 0xAB.
                for (int i = 0; i <= l - 1; ++i)
                    b[i] = Convert.ToByte(hexEncoded.Substring((i * 2), 2), 16);

                return b;
            } catch (Exception ex) {
                // Any parse failure, such as a non-hex digit, is rethrown as FormatException with
                // the input text and the original exception kept as inner.
                throw new FormatException(
                "The provided string does not appear to be Hex encoded:" + System.Environment.NewLine + hexEncoded + System.Environment.NewLine, ex);
            }

        }



    }

    /// <summary>
    /// Hashes are laid out as salt and digest in one byte array; ComputeHash, VerifyHash and
    /// hashPasswordFromSaltedPassword must use the same algorithm, format, encoding and salt
    /// position for a stored value to check out.
    /// </summary>
    public class StringHashing {


        /// <summary>
        /// This computes a salted hash using a tail salt position.
        /// </summary>
        public static string ComputeHash(string plainText, StringUtil.HASH_ALGORITM hashAlgorithm, byte[] saltBytes) {
            // Defaults: base64 output, UTF-8 input, tail salt, and the salt stored with the hash,
            // matching the short VerifyHash overload.
            return ComputeHash(plainText, hashAlgorithm, saltBytes, StringUtil.ENCRYPTION_FORMAT.base64, StringUtil.ENCODING_TYPES.utf8, StringUtil.SALT_POSITION.tail, true);
        }


        /// <summary>
        /// Computes the salted hash of a string and returns a hash value in the specified format
        /// </summary>
        public static string ComputeHash(string plainText, StringUtil.HASH_ALGORITM hashAlgorithm, byte[] saltBytes, StringUtil.ENCRYPTION_FORMAT format, StringUtil.ENCODING_TYPES encodingType, StringUtil.SALT_POSITION saltPosition, bool addSaltToHash) {

            // If salt bytes are null (no salt) and the hash algorithm isn't MD5, then generate a salt.
            if ((saltBytes == null) && (hashAlgorithm != StringUtil.HASH_ALGORITM.md5)) {
                // A generated salt is only recoverable if addSaltToHash stays true, since it is
                // not returned any other way.
                saltBytes = generateRandomSalt();
            }
            // Gets our encoder by enumeration type, and get our plainTextBytes so we can start hashing.
            byte[] plainTextBytes = StringUtil.getEncoder(encodingType).GetBytes(plainText);
            
            // For md5, saltBytes may stay null: no branch below reads it when the algorithm is
            // md5, so md5 output is never salted.
            byte[] hashHolder = null;

            // if our hashAlgorithm isnt md5, we need to add salt hashing to our algorithm
            if (hashAlgorithm != StringUtil.HASH_ALGORITM.md5)
                hashHolder = new byte[plainTextBytes.Length + saltBytes.Length];
            // else hash the plain text alone
            else hashHolder = plainTextBytes;

            // if the algorithm isnt md5, we are creating a salted hash in a different matter.
            if (hashAlgorithm != StringUtil.HASH_ALGORITM.md5) {
                if (saltPosition == StringUtil.SALT_POSITION.tail) {
                    for (int i = 0; i < plainTextBytes.Length; i++)
                        hashHolder[i] = plainTextBytes[i];
                    for (int i = 0; i < saltBytes.Length; i++)
                        hashHolder[plainTextBytes.Length + i] = saltBytes[i];
                }
                else {
                    for (int i = 0; i < saltBytes.Length; i++)
                        hashHolder[i] = saltBytes[i];
                    for (int i = 0; i < plainTextBytes.Length; i++)
                        hashHolder[saltBytes.Length + i] = plainTextBytes[i];
                }
                    
            }

            // gets our enumerated hashing algorith
            using HashAlgorithm ha = StringUtil.getHashAlgoritm(hashAlgorithm);

            // Computes hash and stores it in the hashBytes array
            byte[] hashBytes = ha.ComputeHash(hashHolder);

            int byteCount = 0;

            // if we are adding the salt to our hash then we need to hold enough information in our
            // returned hashed byte[] for proper salting.
            if (addSaltToHash && hashAlgorithm != StringUtil.HASH_ALGORITM.md5) {
                byteCount = hashBytes.Length + saltBytes.Length;
            }
            else {
                byteCount = hashBytes.Length;
            }

            // byteHash is used to hold a salted hash in the event we choose to save the salt with the hash
            byte[] byteHash = new byte[byteCount];

            // With head position the digest sits after the salt, e.g. a 32 byte sha256 digest with
            // a 6 byte salt gives byteCount 38 and hashStart 6. Without saved salt byteCount
            // equals the digest length, so hashStart is 0.
            int hashStart = (saltPosition == StringUtil.SALT_POSITION.head) ? byteCount - hashBytes.Length : 0;
            for (int i = 0; i < hashBytes.Length; i++)
                byteHash[hashStart + i] =  hashBytes[i];
            // if condition met, then we create the salt bytes after the hash byte positions (tail), or before them (head)
            if (addSaltToHash && hashAlgorithm != StringUtil.HASH_ALGORITM.md5) {
                for (int i = 0; i < saltBytes.Length; i++)
                    byteHash[(saltPosition == StringUtil.SALT_POSITION.head ? 0 : hashBytes.Length) + i] = saltBytes[i];
            }

            return getFormatedStringFromHash(format, byteHash, encodingType);

        }




        /// <summary>
        /// Verifies a string to a given salted hash string value from tail position using the utf8 encoder and base64 hash encoded format
        /// </summary>
        public static bool VerifyHash(string plainText, StringUtil.HASH_ALGORITM hashAlgorithm, string hashValue) {
            return VerifyHash(plainText, hashAlgorithm, hashValue, StringUtil.ENCRYPTION_FORMAT.base64, StringUtil.ENCODING_TYPES.utf8, StringUtil.SALT_POSITION.tail);
        }

        /// <summary>
        /// Verifies a string to a given salted hash string value from a given format and salt position
        /// </summary>
        public static bool VerifyHash(string plainText, StringUtil.HASH_ALGORITM hashAlgorithm, string hashValue, StringUtil.ENCRYPTION_FORMAT format, StringUtil.ENCODING_TYPES encodingType, StringUtil.SALT_POSITION saltPosition) {

            byte[] hashByte = getByteArrayFromEncodedString(format, hashValue, encodingType);
            // Each HASH_ALGORITM value is its digest size in bits, so this is the byte count, e.g.
            // sha256 gives 256 / 8 = 32. Changing an enum value breaks this split.
            int hashSize = (int)hashAlgorithm / 8;

            // Anything shorter than a bare digest cannot hold a hash, so the check fails instead
            // of reading past the array.
            if ((hashByte == null) || (hashByte.Length < hashSize)) return false;

            byte[] saltBytes = new byte[hashByte.Length - hashSize];

            for (int i = 0; i < saltBytes.Length; i++)
                saltBytes[i] = hashByte[hashSize + i];

            // Tail layout is digest then salt; head layout is salt then digest. For head, the salt
            // is the first Length - hashSize bytes.
            if (saltPosition == StringUtil.SALT_POSITION.tail) {
                for (int i = 0; i < saltBytes.Length; i++)
                    saltBytes[i] = hashByte[hashSize + i];
            }
            else {
                for (int i = 0; i < saltBytes.Length; i++)
                    saltBytes[i] = hashByte[i];
            }

            // Recomputing with addSaltToHash set rebuilds the stored layout, salt included, so a
            // plain string comparison is enough.
            string expectedHashString = ComputeHash(plainText, hashAlgorithm, saltBytes, format, encodingType, saltPosition, true);

            return (hashValue == expectedHashString);

        }

        /// <summary>
        /// As the name implies, if given a hashed plain text password and the salted hash, pulls the hashed value (minus salt) to 
        /// be used against the user entered password
        /// </summary>
        public static string hashPasswordFromSaltedPassword(string plainText, StringUtil.HASH_ALGORITM hashAlgorithm, string hashValue) {
            return hashPasswordFromSaltedPassword(plainText, hashAlgorithm, hashValue, StringUtil.ENCRYPTION_FORMAT.base64, StringUtil.ENCODING_TYPES.utf8, StringUtil.SALT_POSITION.tail);
        }

        /// <summary>
        /// As the name implies, if given a hashed plain text password and the salted hash, pulls the hashed value (minus salt) to 
        /// be used against the user entered password
        /// </summary>
        public static string hashPasswordFromSaltedPassword(string plainText, StringUtil.HASH_ALGORITM hashAlgorithm, string hashValue, StringUtil.ENCRYPTION_FORMAT format, StringUtil.ENCODING_TYPES encodingType, StringUtil.SALT_POSITION saltPosition) {

            byte[] hashByte = getByteArrayFromEncodedString(format, hashValue, encodingType);

            int hashSize = (int)hashAlgorithm / 8;

            // Unlike VerifyHash, this reports an unusable stored value as an empty string rather
            // than false.
            if ((hashByte == null) || (hashByte.Length < hashSize)) return String.Empty;

            byte[] saltBytes = new byte[hashByte.Length - hashSize];

            if (saltPosition == StringUtil.SALT_POSITION.tail) {
                for (int i = 0; i < saltBytes.Length; i++)
                    saltBytes[i] = hashByte[hashSize + i];
            }
            else {
                for (int i = 0; i < saltBytes.Length; i++)
                    saltBytes[i] = hashByte[i];
            }

            // Returns the recomputed salted hash in the stored format, so the caller compares it
            // with the stored string.
            return ComputeHash(plainText, hashAlgorithm, saltBytes, format, encodingType, saltPosition, true);

        }

        /// <summary>
        /// Generates a random salt with size between the min and max salt sizes.  Just a generic salt if you do
        /// not have a writable external salt storage location.
        /// </summary>
        public static byte[] generateRandomSalt() {
            int minSize = 4;
            int maxSize = 8;

            System.Random r = new System.Random();
            // Random.Next excludes its upper bound, so salts are 4 to 7 bytes long.
            int size = r.Next(minSize, maxSize);
            byte[] result = new byte[size];
            using RNGCryptoServiceProvider rngProvider = new RNGCryptoServiceProvider();
            // Fills the salt with non-zero bytes only.
            rngProvider.GetNonZeroBytes(result);

            return result;

        }

        /// <summary>
        /// Converts a byte[] to a string using the enumerated encryption format
        /// </summary>
        public static string getFormatedStringFromHash(StringUtil.ENCRYPTION_FORMAT format, byte[] hash, StringUtil.ENCODING_TYPES encodingType) {

            switch (format) {
                case StringUtil.ENCRYPTION_FORMAT.base64:
                    return System.Convert.ToBase64String(hash);
                case StringUtil.ENCRYPTION_FORMAT.hex:
                    return StringUtil.ToHex(hash);

                // Plain format decodes the raw bytes as text in the chosen encoding.
                default:
                    return StringUtil.getEncoder(encodingType).GetString(hash);
            }
        }

        /// <summary>
        /// Converts a string encoded byte array to its equivalent byte[]
        /// </summary>
        public static byte[] getByteArrayFromEncodedString(StringUtil.ENCRYPTION_FORMAT format, string strHash, StringUtil.ENCODING_TYPES encodingType) {
            switch (format) {
                case StringUtil.ENCRYPTION_FORMAT.base64:
                    // Convert.FromBase64String throws FormatException on invalid base64 text.
                    return System.Convert.FromBase64String(strHash);
                case StringUtil.ENCRYPTION_FORMAT.hex:
                    return StringUtil.FromHex(strHash);

                default:
                    return StringUtil.getEncoder(encodingType).GetBytes(strHash);
            }
        }


    }
}
