/*
 * Returns the available formatter of a given type, such as FormUrlEncodedFormatter.
 */
namespace ZentaNor.Login.Contracts.Interfaces.ContentFormatters
{
    public interface IContentFormattersFactory
    {
        T GetSpecific<T>() where T : IContentFormatter;
    }
}
