// Stand-in for DevOne.Security.Cryptography.BCrypt, which NuGet doesn't serve:
// the one member this library calls, handed on to BCrypt.Net-Next.
namespace DevOne.Security.Cryptography.BCrypt
{
    public static class BCryptHelper
    {
        public static string HashPassword(string password, string salt)
        {
            return global::BCrypt.Net.BCrypt.HashPassword(password, salt);
        }
    }
}
