using SimpleInjector;

namespace torbeRia.BusinessLogic.Infrastructure.Interfaces
{
    /// <summary>The program's container, for the view models that ask it for their windows' view models.</summary>
    public interface IContainer
    {
        Container Get();
    }
}
