using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.Request;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Infrastructure.ContentFormatters;
using ZentaNor.Login.Infrastructure.Crypto;
using ZentaNor.Login.Infrastructure.RequestParameters;

namespace ZentaNor.Login.BusinessLogic
{
    /// <summary>
    /// Represents general operations with ZentaNor oAuth
    /// </summary>
    public class OAuth : IOAuth
    {
        private const string REDIRECT_URL = "redirect_uri";
        private const string CODE = "code";
        private const string GRANT_TYPE = "grant_type";
        private const string AUTHORIZATION_CODE = "authorization_code";
        private const string REFRESH_TOKEN = "refresh_token";

        /// <summary>
        /// These are the scheme names for the Authorization header: Basic carries the client
        /// credentials, Bearer carries an access token.
        /// </summary>
        private const string BASIC_AUTH_SCHEME = "Basic";
        private const string BEARER_AUTH_SCHEME = "Bearer";

        private const string OAUTH = "OAuth";
        private const string USER = "User";

        /// <summary>
        /// These are path segments appended after the controller base, giving for example the
        /// revoke endpoint under OAuth.
        /// </summary>
        private const string REVOKE_PART = "revoke";
        private const string INFO_PART = "info";

        private readonly IOAuthClientProvider clientProvider;
        private readonly IRequestBuilderFactory requestBuilderFactory;
        private readonly IContentFormattersFactory contentFormattersFactory;

        public OAuth(IRequestBuilderFactory requestBuilderFactory, IOAuthClientProvider clientProvider, IContentFormattersFactory contentFormattersFactory)
        {
            this.requestBuilderFactory = requestBuilderFactory;
            this.clientProvider = clientProvider;
            this.contentFormattersFactory = contentFormattersFactory;
        }

        /// <summary>
        /// Performs request to nd in order to receive an tokens
        /// </summary>
        /// <param name="code">Code that was received during call of authorization page after user's authentication</param>
        /// <param name="redirectUrl">A redirect URL that was used to call the authorization page</param>
        /// <param name="ndAppId">An application that wants to access ZentaNor</param>
        /// <param name="ndAppSecret">An application secret that was issued by ZentaNor</param>
        /// <returns><see cref="NdRefreshTokenResponse"/></returns>
        public OperationResult<NdRefreshTokenResponse> ObtainTokensByCode(string code, string redirectUrl, string ndAppId, string ndAppSecret)
        {
            var requestParameters = new List<IRequestParameter<string>>
            {
                new RequestParameter<string>(GRANT_TYPE, AUTHORIZATION_CODE),
                new RequestParameter<string>(CODE, code),
                new RequestParameter<string>(REDIRECT_URL, redirectUrl)
            };

            return ObtainTokens(requestParameters, ndAppId, ndAppSecret);
        }

        /// <summary>
        /// Performs request to nd in order to receive an tokens
        /// </summary>
        /// <param name="refreshToken">Refresh token</param>
        /// <param name="ndAppId">An application that wants to access ZentaNor</param>
        /// <param name="ndAppSecret">An application secret that was issued by ZentaNor</param>
        /// <returns><see cref="NdRefreshTokenResponse"/></returns>
        public OperationResult<NdRefreshTokenResponse> ObtainTokensByRefreshToken(string refreshToken, string ndAppId, string ndAppSecret)
        {
            // This returns a failure result without any network call when the refresh token is
            // null or empty, so callers always get a non-null result.
            if (string.IsNullOrEmpty(refreshToken))
            {
                return new OperationResult<NdRefreshTokenResponse>
                {
                    Status = OperationStatus.Failure,
                    StatusMessage = "No refresh token",
                    Result = null
                };
            }

            var requestParameters = new List<IRequestParameter<string>>
            {
                new RequestParameter<string>(GRANT_TYPE, REFRESH_TOKEN),
                new RequestParameter<string>(REFRESH_TOKEN, refreshToken)
            };

            return ObtainTokens(requestParameters, ndAppId, ndAppSecret);
        }

        /// <summary>
        /// This is the shared token exchange for both grant types. It is always sent as a
        /// form-encoded POST to the V1 OAuth controller and authenticated with Basic client
        /// credentials, not with a user token.
        /// </summary>
        private OperationResult<NdRefreshTokenResponse> ObtainTokens(IEnumerable<IRequestParameter<string>> requestParameters, string ndAppId, string ndAppSecret)
        {
            // Each call takes a fresh builder from the factory so that parameters from one request
            // never leak into another.
            IRequestBuilder builder = requestBuilderFactory.Get();

            builder
                .SetInitialData(new ControllerMetadata
                {
                    BaseUrlPart = OAUTH,
                    ApiVersion = ApiVersion.V1
                })
                .SetMethod(HttpMethod.Post)
                .SetContentFormatter(contentFormattersFactory.GetSpecific<FormUrlEncodedFormatter>())
                .AddBodyParameter(requestParameters);

            return builder
                .Build<NdRefreshTokenResponse>()
                .Execute(clientProvider.GetClient(GetAuthenticationHeader(ndAppId, ndAppSecret)));
        }

        /// <summary>
        /// Performs request to nd in order to revoke token
        /// </summary>
        /// <param name="accessToken">Token that you are using for now</param>
        /// <param name="token">Token that you want to revoke</param>
        /// <param name="hint">Hint about token to revoke</param>
        /// <param name="host">An host that was used before</param>
        /// <returns><see cref="NdRevokeTokenResponse"/>></returns>
        public OperationResult<NdRevokeTokenResponse> RevokeToken(string accessToken, string token, TokenTypeHint hint, string host = null)
        {
            // Revocation uses API V2, unlike the token and user-info calls, and it authenticates
            // with the caller's Bearer token instead of the client credentials.
            IRequestBuilder builder = requestBuilderFactory.Get();

            builder
                .SetInitialData(new ControllerMetadata
                {
                    BaseUrlPart = OAUTH,
                    ApiVersion = ApiVersion.V2
                })
                .SetMethod(HttpMethod.Post)
                .AddUriPart(REVOKE_PART)
                .SetContentFormatter(contentFormattersFactory.GetSpecific<FormUrlEncodedFormatter>())
                .AddBodyParameter(new TokenParameter().SetValue(token))
                .AddBodyParameter(new TokenTypeHintParameter().SetValue(hint));

            return builder
                .Build<NdRevokeTokenResponse>()
                .Execute(clientProvider.GetClient(GetAuthenticationHeader(accessToken), host));
        }

        /// <summary>
        /// Returns <see cref="NdUserInfo"/>
        /// </summary>
        /// <param name="userId">Id of user</param>
        /// <param name="accessToken">Token that you used to receive this user id</param>
        /// <returns></returns>
        public OperationResult<NdUserInfo> GetUserInfo(string userId, string accessToken)
        {
            IRequestBuilder requestBuilder = requestBuilderFactory.Get();

            requestBuilder
                .SetInitialData(new ControllerMetadata
                {
                    BaseUrlPart = USER,
                    ApiVersion = ApiVersion.V1
                })
                .SetMethod(HttpMethod.Get);

            // If userId is null or whitespace, the path is just the info segment under User, which
            // reads the profile of the token's own user. Otherwise the id comes before the info
            // segment.
            if (!string.IsNullOrWhiteSpace(userId))
            {
                requestBuilder.AddUriPart(userId);
            }

            requestBuilder.AddUriPart(INFO_PART);

            return requestBuilder
                .Build<NdUserInfo>()
                .Execute(clientProvider.GetClient(GetAuthenticationHeader(accessToken)));
        }

        /// <summary>
        /// This builds the RFC 7617 Basic value base64("id:secret"). For example, id "a" and secret
        /// "b" give "a:b", which encodes to "YTpi". ASCII encoding turns any non-ASCII character
        /// into '?', so the id and secret must be ASCII.
        /// </summary>
        private AuthenticationHeaderValue GetAuthenticationHeader(string ndAppId, string ndAppSecret)
        {
            var credentials = $"{ndAppId}:{ndAppSecret}";
            byte[] plainTextBytes = Encoding.ASCII.GetBytes(credentials);
            return new AuthenticationHeaderValue(BASIC_AUTH_SCHEME, Convert.ToBase64String(plainTextBytes));
        }

        private AuthenticationHeaderValue GetAuthenticationHeader(string accessToken)
        {
            return new AuthenticationHeaderValue(BEARER_AUTH_SCHEME, accessToken);
        }

        /// <summary>
        /// This holds the controller base path and API version that are passed to the request
        /// builder's SetInitialData.
        /// </summary>
        private class ControllerMetadata : IControllerMetadata
        {
            public ApiVersion ApiVersion { get; set; }
            public string BaseUrlPart { get; set; }
        }
    }
}
