namespace ZentaNor.Login.Contracts.Enums
{
    public enum OperationStatus
    {
        Failure,
        Success
    }

    public enum TokenTypeHint
    {
        AccessToken,
        RefreshToken
    }

    public enum ApiVersion
    {
        V1,
        V2
    }

    /// <summary>Sign-in in the default browser (PKCE) or in the embedded LoginForm.</summary>
    public enum AuthorizationMethod
    {
        DefaultBrowser,
        Embedded
    }

    public enum ProxyOptions
    {
        Automatic,
        None,
        Manual
    }
}
