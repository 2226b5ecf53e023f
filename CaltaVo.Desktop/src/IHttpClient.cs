/*
 * Declares an asynchronous fetch of web IDs from a base URL, bounded by a timeout and a
 * cancellation source.
 */
using System.Threading;
using System.Threading.Tasks;

interface IHttpClient
{
    Task<string[]> GetWebIds(string baseUrl, int timeoutMilliseconds, CancellationTokenSource cancellationTokenSource);   
}
