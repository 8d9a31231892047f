using System;

namespace ZentaNor.Login.Infrastructure.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Runs the action on the value unless it is null.</summary>
        public static void NullCheck<T>(this T value, Action<T> action)
        {
            if (value != null)
            {
                action(value);
            }
        }

        /// <summary>The function's result for the value, or the default when it is null.</summary>
        public static TResult NullCheck<T, TResult>(this T value, Func<T, TResult> function) =>
            value == null ? default(TResult) : function(value);
    }
}
