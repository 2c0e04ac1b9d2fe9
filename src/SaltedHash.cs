using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace iTor11QALibrary
{
    /// <summary>Salted hash manager</summary>
    /// <example>
    /// // create password hash and salt string
    /// SaltedHash sh = new SaltedHash("your_password_word");
    /// 
    /// // store sh.Salt & sh.Hash to your database
    ///
    /// // load string from your database (using sh.Salt, input cleartext_password
    /// string sh_test = SaltedHash.ComputeHash(sh.Salt, "your_password_word");
    /// 
    /// // validate HASH function result
    /// if (sh.Hash == sh_test){ Console.WriteLine("BINGO!!"); }
    /// else{ Console.WriteLine("OOoOPS... Wrong Password."); }
    /// </example>
    public class SaltedHash
    {
        private const int SaltLength = 32;

        public string Hash { get; private set; }

        public string Salt { get; set; }

        public SaltedHash(string password)
        {
            byte[] saltBytes = new byte[SaltLength];
            using (RNGCryptoServiceProvider rng =
              new RNGCryptoServiceProvider())
            {
                rng.GetNonZeroBytes(saltBytes);
                // The 32 salt bytes encode to 44 Base64 characters, which ComputeHash decodes back
                // to bytes.
                this.Salt = Convert.ToBase64String(saltBytes);
                this.Hash = SaltedHash.ComputeHash(this.Salt, password);
            }
        }

        // Compute Hash function
        public static string ComputeHash(string salt, string password)
        {

            // The salt must be valid Base64, or this throws FormatException.
            byte[] SaltBytes = Convert.FromBase64String(salt);


            // This is PBKDF2 with HMAC-SHA1 and 1000 iterations. Changing the count or the output
            // length makes every stored hash fail to match.
            using (Rfc2898DeriveBytes rfc2898 =
              new Rfc2898DeriveBytes(password, SaltBytes, 1000))
            {
                // The 256 derived bytes encode to 344 Base64 characters. The same salt, password
                // and iteration count always give the same string, which Verify relies on.
                return Convert.ToBase64String(rfc2898.GetBytes(256));
            }
        }

        // Verify Password
        public static bool Verify(string salt, string hash, string password)
        {
            string tmpHash = SaltedHash.ComputeHash(salt, password);
            return (hash == tmpHash);
        }
    }
}
