namespace ZentaNor.Login.Contracts.Models
{
    /// <summary>A third-party client whose id and secret replace the host's.</summary>
    public class ClientContext
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
