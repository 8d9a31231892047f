/*
 * Outcome of a service call: a status and a message, and for OperationResult<T> also a value.
 */
using ZentaNor.Login.Contracts.Enums;

namespace ZentaNor.Login.Contracts.Models
{
    public class OperationResult
    {
        public OperationStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public bool IsSuccessful => Status == OperationStatus.Success;
    }

    public class OperationResult<T> : OperationResult
    {
        public T Result { get; set; }

        /// <summary>A successful result that carries a value.</summary>
        public bool HasResult => IsSuccessful && Result != null;

        public T ToResult() => ToResult(default(T));

        /// <summary>
        /// Falls back unless the call succeeded with a non-null Result; for example, a Failure that
        /// still carries a value gives defaultValue.
        /// </summary>
        public T ToResult(T defaultValue) => HasResult ? Result : defaultValue;
    }
}
