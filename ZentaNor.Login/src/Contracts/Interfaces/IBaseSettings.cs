/*
 * Settings object that exposes a Reload operation.
 */
namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IBaseSettings
    {
        object FakeProperty { get; }
        void Reload();
    }
}
