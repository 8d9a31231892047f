/*
 * Builds the user-agent text as ZentaNorLogin/ followed by this assembly's version. When
 * withPlatform is true, the operating system description follows in parentheses.
 */
using System;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure
{
    public class UserAgentProvider : IUserAgentProvider
    {
        public string GetUserAgentString(bool withPlatform)
        {
            var agent = "ZentaNorLogin/" + typeof(UserAgentProvider).Assembly.GetName().Version;
            return withPlatform ? $"{agent} ({Environment.OSVersion})" : agent;
        }
    }
}
