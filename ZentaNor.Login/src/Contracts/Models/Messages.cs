namespace ZentaNor.Login.Contracts.Models.Messages
{
    /// <summary>Signs the current user out.</summary>
    public class LogoutMessage
    {
        public LogoutMessage(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }

        /// <summary>The client whose tokens can no longer be read, when that is the cause.</summary>
        public string ClientId { get; set; }
    }

    public class ShowLoginMessage
    {
    }

    /// <summary>Asks the user before signing out.</summary>
    public class LogoutConfirmMessage
    {
    }

    public class SettingMessage
    {
    }

    public class AboutMessage
    {
    }
}
