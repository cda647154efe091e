using System;
using System.Security.Cryptography;

namespace GettingStartedDemo.DomainModel
{
    /// <summary>
    /// Turns a password into a salted PBKDF2 hash, so that the store keeps no password in plain text.
    /// </summary>
    public static class PasswordHash
    {
        const int Iterations = 100000;

        /// <summary>
        /// Creates the text to keep in <see cref="Author.Password"/> for the given password.
        /// </summary>
        public static string Create(string password)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(password, salt));
        }

        /// <summary>
        /// Gets a value that determines whether or not the password matches a text made by <see cref="Create"/>.
        /// </summary>
        public static bool Verify(string password, string hash)
        {
            var parts = (hash ?? string.Empty).Split(':');
            if (parts.Length != 2)
            {
                return false;
            }
            try
            {
                var expected = Convert.FromBase64String(parts[1]);
                var actual = Derive(password, Convert.FromBase64String(parts[0]));
                var difference = expected.Length ^ actual.Length;
                for (var i = 0; i < Math.Min(expected.Length, actual.Length); i++)
                {
                    difference |= expected[i] ^ actual[i];
                }
                return difference == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        static byte[] Derive(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
