namespace ZentaNor.Login.Contracts.Interfaces.RequestParameters
{
    public interface IRequestParameter
    {
        string Name { get; }
        /// <summary>The value as the service expects it.</summary>
        string FormattedValue { get; }
    }

    public interface IRequestParameter<T> : IRequestParameter
    {
        T Value { get; }
    }
}
