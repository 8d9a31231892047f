/*
 * Runs a function under a lock named by key and returns its result.
 */
using System;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IOAuthLocker
    {
        T ExecuteLocked<T>(string key, Func<T> function);
    }
}
