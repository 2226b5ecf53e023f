/*
 * Picks a base URL whose health endpoint answers by probing all candidates at once and returning
 * whichever first replies with the text OK. A lone candidate is returned unprobed. An empty list
 * yields null, as does one where every probe fails, times out or gives another reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// Checks server availability.
/// </summary>
class HealthCheckClient : IServerResolver
{
    #region Constants

    private const string ApiHealthCheckPath = "/api/system/healthcheck";

    #endregion

    #region Public methods

    public async Task<string> FindReachableServer(string[] baseUrls)
    {
        // Already checked.
        if (baseUrls.Length == 1)
        {
            return baseUrls[0];
        }
        else
        {
            using (HttpClient client = new HttpClient())
            {
                // The three-second timeout bounds each probe, so a silent host fails instead of
                // stalling the search.
                client.Timeout = TimeSpan.FromMilliseconds(3000);

                // Http request check.
                Dictionary<int, Task<string>> tasks = baseUrls.Select(baseUrl => CheckServerAsync(client, baseUrl))
                                                                    .ToDictionary(task => task.Id, task => task);

                // No servers.
                if (!tasks.Any())
                {
                    return null;
                }

                // Loop over pending tasks.
                while (tasks.Any())
                {
                    // WhenAny returns whichever probe finishes first, so the fastest healthy
                    // server wins, not the first listed.
                    Task<string> t = await Task.WhenAny(tasks.Values);
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        if (t.Result == null)
                        {
                            tasks.Remove(t.Id);
                        }
                        else
                        {
                            return t.Result;
                        }
                    }
                    else
                    {
                        // Faulted or canceled probes, such as timeouts or error status codes, are
                        // dropped and the loop waits on the rest.
                        tasks.Remove(t.Id);
                    }
                }

                return null;
            }
        }
    }

    #endregion

    #region Private methods

    private async Task<string> CheckServerAsync(HttpClient client, string baseUrl)
    {
        string result = await client.GetStringAsync(baseUrl + ApiHealthCheckPath);

        // Only an exact "OK" body marks the server healthy.
        return result == "OK" ? baseUrl : null;
    }

    #endregion
}
