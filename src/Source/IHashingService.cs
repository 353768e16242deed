/*
 * Contract for a service that hashes arbitrary text and, separately, email addresses.
 */
namespace Atlassian.Api.Hash
{
    public interface IHashingService
    {
        string Hash(string source);

        string HashEmail(string email);
    }
}
