/*
 * A built request that sends itself with a given client and wraps the outcome.
 */
using System.Net.Http;
using ZentaNor.Login.Contracts.Models;

namespace ZentaNor.Login.Contracts.Interfaces.Request
{
    public interface IRequest<T>
    {
        OperationResult<T> Execute(HttpClient client);
    }
}
