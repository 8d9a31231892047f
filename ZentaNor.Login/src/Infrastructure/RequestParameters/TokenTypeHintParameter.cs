/*
 * A token_type_hint request parameter that starts as the access-token hint and can be changed
 * through SetValue, which returns the same instance.
 */
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Infrastructure.RequestParameters
{
    /// <summary>Which kind of token is revoked, as access_token or refresh_token (RFC 7009).</summary>
    public class TokenTypeHintParameter : RequestParameter<TokenTypeHint>
    {
        public TokenTypeHintParameter() : base("token_type_hint", TokenTypeHint.AccessToken)
        {
        }

        /// <summary>
        /// Only RefreshToken maps to refresh_token; every other value of TokenTypeHint is sent as
        /// access_token.
        /// </summary>
        public override string FormattedValue => Value == TokenTypeHint.RefreshToken ? "refresh_token" : "access_token";

        public IRequestParameter<TokenTypeHint> SetValue(TokenTypeHint hint)
        {
            Value = hint;
            return this;
        }
    }
}
