// Small working replacement for Nancy (not served by any registry): route arguments and the
// posted form as dynamic values. A missing name reads as null.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;

namespace Nancy
{
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name]
        {
            // A missing name reads as null here; in Nancy it reads as a DynamicDictionaryValue
            // whose HasValue is false.
            get => values.TryGetValue(name, out var value) ? value : null;
            set => values[name] = value == null || value is DynamicDictionaryValue ? (object)value : new DynamicDictionaryValue(value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }
    }

    public class DynamicDictionaryValue
    {
        public DynamicDictionaryValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

        public static implicit operator string(DynamicDictionaryValue value) => value?.ToString();

        public static implicit operator int(DynamicDictionaryValue value) =>
            value.Value is string text ? int.Parse(text, CultureInfo.InvariantCulture) : Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);
    }
}
