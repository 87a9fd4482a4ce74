/*
 * Declares a log sink with a settable minimum severity, an error-writing method and XML
 * configuration loading. TextLogAdapter implements it.
 */
using System.Xml.Linq;

namespace Mivenor.Logging
{
    public interface ILogAdapter
    {
        Severities ErrorLevel { get; set; }
        void LogError(string machineName, string user, string application, string assembly, string className, string method, Severities severity,
            string exceptionText, string errorMessage, params string[] messageParameters);  
        bool LoadConfiguration(XElement xml);
    }
}
