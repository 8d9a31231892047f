/*
 * Turns request parameters into an HTTP body; FormUrlEncodedFormatter sends each as name and
 * FormattedValue.
 */
using System.Collections.Generic;
using System.Net.Http;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Contracts.Interfaces.ContentFormatters
{
    public interface IContentFormatter
    {
        HttpContent Format(IEnumerable<IRequestParameter> parameters);
    }
}
