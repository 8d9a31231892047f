/*
 * The chosen host, which can be changed and saved, and whether internal hosts are shown.
 */
namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IHostSettings
    {
        string Host { get; set; }
        bool ShowInternalHosts { get; }
        void Save();
    }
}
