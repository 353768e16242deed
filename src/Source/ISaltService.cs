/*
 * Contract for a source of the salt that hashing should currently use.
 */
namespace Atlassian.Api.Hash
{
    public interface ISaltService
    {
        string GetCurrentSalt();
    }
}
