/*
 * Holds one FormUrlEncodedFormatter; GetSpecific returns the first formatter of the requested
 * type.
 */
using System.Linq;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;

namespace ZentaNor.Login.Infrastructure.ContentFormatters
{
    public class ContentFormattersFactory : IContentFormattersFactory
    {
        private readonly IContentFormatter[] formatters = { new FormUrlEncodedFormatter() };

        /// <summary>
        /// First throws InvalidOperationException for a type that isn't in the array.
        /// </summary>
        public T GetSpecific<T>() where T : IContentFormatter => formatters.OfType<T>().First();
    }
}
