/*
 * Declares an asynchronous choice of one base URL from several candidates, or null.
 */
#nullable enable
using System.Threading.Tasks;

interface IServerResolver
{
    Task<string?> FindReachableServer(string[] baseUrls);
}
