using System;
using com.mividex.HashMe.Hashing;

namespace com.mividex.HashMe.Example {
    /// <summary>
    /// Prints the salted base64 hash of the given text, then whether the text verifies against it.
    /// </summary>
    public static class Program {

        public static int Main(string[] args) {
            StringUtil.HASH_ALGORITM algorithm = StringUtil.HASH_ALGORITM.sha256;

            if ((args.Length == 0) || (args.Length > 1 && !Enum.TryParse(args[1], out algorithm))) {
                Console.Error.WriteLine("usage: dotnet run --project example -- <text> [md5|sha1|sha256|sha384|sha512]");
                return 1;
            }

            string hash = StringHashing.ComputeHash(args[0], algorithm, null);
            Console.WriteLine(algorithm + " hash: " + hash);
            Console.WriteLine("verifies: " + StringHashing.VerifyHash(args[0], algorithm, hash));
            return 0;
        }
    }
}
