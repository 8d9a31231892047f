/*
 * A named value sent with a request. By default its text is the invariant-culture conversion of
 * the value, so 1.5 is written 1.5 in every locale, and subclasses may override that text.
 */
using System;
using System.Globalization;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Infrastructure.RequestParameters
{
    public class RequestParameter<T> : IRequestParameter<T>
    {
        public RequestParameter(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public T Value { get; protected set; }
        /// <summary>
        /// A null value gives an empty string.
        /// </summary>
        public virtual string FormattedValue => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}
