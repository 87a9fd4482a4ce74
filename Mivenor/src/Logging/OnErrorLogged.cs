/*
 * Declares a delegate whose parameters match ILogAdapter.LogError one for one, so handlers receive
 * the same error fields.
 */
namespace Mivenor.Logging
{
    public delegate void OnErrorLogged(string machineName, string user, string application, string assembly, string className, string method, Severities severity,
                                    string exceptionText, string errorMessage, params string[] messageParameters);
}
