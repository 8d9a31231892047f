/*
 * Response of a token revocation; it has no fields to read.
 */
namespace ZentaNor.Login.Contracts.Models.Rest
{
    public class NdRevokeTokenResponse
    {
    }
}
