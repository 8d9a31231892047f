namespace ZentaNor.Login.Contracts.Models
{
    /// <summary>A service host and the client the program signs in there with.</summary>
    public class HostInfo
    {
        public int OrderNumber { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public bool IsInternal { get; set; }
    }
}
