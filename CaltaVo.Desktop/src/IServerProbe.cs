/*
 * Declares an asynchronous yes-or-no check of whether a given server base URL can be reached.
 */
using System.Threading.Tasks;

interface IServerProbe
{
    Task<bool> IsServerReachable(string baseUrl);
}
