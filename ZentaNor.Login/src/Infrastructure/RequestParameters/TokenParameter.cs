/*
 * A request parameter named token. It starts with no value, and SetValue fills it in and returns
 * the same instance, so the result can go straight into AddBodyParameter.
 */
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Infrastructure.RequestParameters
{
    /// <summary>The token to revoke (RFC 7009).</summary>
    public class TokenParameter : RequestParameter<string>
    {
        public TokenParameter() : base("token", null)
        {
        }

        public IRequestParameter<string> SetValue(string token)
        {
            Value = token;
            return this;
        }
    }
}
