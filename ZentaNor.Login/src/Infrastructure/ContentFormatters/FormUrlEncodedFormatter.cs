/*
 * Encodes the parameters as an application/x-www-form-urlencoded body, each as its name and
 * FormattedValue, in the given order; repeated names are all kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Infrastructure.ContentFormatters
{
    public class FormUrlEncodedFormatter : IContentFormatter
    {
        public HttpContent Format(IEnumerable<IRequestParameter> parameters) =>
            new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.FormattedValue)));
    }
}
