/*
 * Writes error entries as delimited lines to numbered text files under one directory, for example
 * errorLog_0.log and errorLog_1.log. Each setting is read from the configuration XML every time it
 * is accessed, and a field default is used when the XML has no matching element. As a result, a
 * new configuration takes effect on the very next write. LogError drops entries below ErrorLevel,
 * asks Index for the file number based on the files already on disk, and appends one line per
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Common;
using Mivenor.Extensions;
using Mivenor.Xml;

namespace Mivenor.Logging
{
    public class TextLogAdapter : ILogAdapter
    {
        /// <summary>
        /// Used only when the configuration has no errorLevel element; with the default Moderate,
        /// Low entries are skipped.
        /// </summary>
        private Severities _errorLevel = Severities.Moderate;
        private long _sizeLimit = 5120;
        private string _fileName = "errorLog";
        private int _lastindex = 0;
        private string _path = ".";
        private string _delimiter = ", ";
        private string _extension = "log";

        private bool _columnHeaders = false;
        /// <summary>
        /// Default field names, one for each entry of the row built in LogError and in the same
        /// order. They are also the names that a configured fieldList must use.
        /// </summary>
        private List<string> _includeFields = new List<string>()
                                                  {
                                                      "severity",
                                                      "machine",
                                                      "user",
                                                      "application",
                                                      "assembly",
                                                      "className",
                                                      "method",
                                                      "errorMessage",
                                                      "exceptionText"
                                                  };
        /// <summary>
        /// Starts as an element with no children, so each setting falls back to its default until
        /// LoadConfiguration replaces it.
        /// </summary>
        private XElement _configuration = new XElement("empty");

        private string Delimiter
        {
            get
            {
                return _configuration.GetChildElementValue("delimiter") ?? _delimiter;
            }
        }

        public Severities ErrorLevel
        { 
            get
            {
                // Enum.Parse accepts the configured text as a member name or a number, for example
                // High or 3; any other text throws ArgumentException. A configured value overrides
                // the setter.
                return
                    (Severities) Enum.Parse(typeof (Severities),
                                            _configuration.GetChildElementValue("errorLevel") ??
                                            _errorLevel.ToString());
            }
            // Changes only the fallback, so it has no effect while the configuration holds an
            // errorLevel element.
            set
            {
                _errorLevel = value;
            }
        }

        private string Extension
        {
            get
            {
                return _configuration.GetChildElementValue("extension") ?? _extension;
            }
        }

        private string FileName
        {
            get
            {
                return _configuration.GetChildElementValue("fileName") ?? _fileName;
            }
        }

        private List<string> IncludeFields
        {
            get
            {
                var configElement = _configuration.Element("fieldList");
                // A fieldList element replaces the defaults with the values of its children, so an
                // empty fieldList selects no fields at all.
                return configElement == null
                           ? _includeFields
                           : configElement.Elements().Select(e => e.Value).ToList();
            }
        }

        private long SizeLimit
        {
            get
            {
                var configValue = _configuration.GetChildElementValue("sizeLimit");
                // long.Parse throws FormatException when the configured text is not a whole
                // number.
                return configValue == null ? _sizeLimit : long.Parse(configValue);
            }
        }

        private string Path
        {
            get
            {
                return _configuration.GetChildElementValue("path") ?? _path;
            }
        }

        /// <summary>
        /// Recomputed from the directory listing on every call. It assumes the files are numbered
        /// from 0 with no gaps, so the highest existing index is the match count minus one.
        /// </summary>
        private int Index
        {
            get
            {
                // GetFiles throws when Path does not exist, which is why LoadConfiguration creates
                // the directory.
                var directory = new DirectoryInfo(Path);
                // The underscore keeps files that only begin with FileName, such as FileName.log,
                // out of the count.
                var listings = directory.GetFiles(string.Format("{0}_*.{1}", FileName, Extension), SearchOption.TopDirectoryOnly);

                if (listings.Length == 0)
                    return 0;

                // Writes go on into the newest file, the one with the highest index, until it is over the limit
                // (in whole kilobytes); then a new file is started.
                var last = new FileInfo(System.IO.Path.Combine(Path, string.Format("{0}_{1}.{2}", FileName, listings.Length - 1, Extension)));
                // Example: with errorLog_0.log and errorLog_1.log present, the newest file is
                // index 1. At 5,243,904 bytes it counts as 5121 KB, which is over 5120, so 2 is
                // returned and a new file starts. At 5,242,880 bytes it counts as exactly 5120 KB,
                // so writing stays in index 1.
                return last.Exists && last.Length / 1024 > SizeLimit ? listings.Length : listings.Length - 1;

            }
        }

        public void LogError(string machineName, string user, string application, string assembly, string className, string method, Severities severity, string exceptionText, string errorMessage, params string[] messageParameters)
        {
            // With ErrorLevel set to High, only High and Critical entries are written.
            if (severity < ErrorLevel) return;

            // The row must keep the order of _includeFields, because values are paired with names
            // by position. string.Format throws FormatException when errorMessage contains a
            // placeholder index beyond messageParameters.
            var errorRow = new[]
                               {
                                   severity.ToString(),
                                   machineName,
                                   user,
                                   application,
                                   assembly,
                                   className,
                                   method,
                                   string.Format(errorMessage, messageParameters),
                                   exceptionText
                               };

            // The keys come from _includeFields and not from IncludeFields, so configured names
            // only select a value when they match these defaults.
            var errorDictionary = _includeFields.Zip(errorRow);

            // Path and Index are evaluated again here. The writer appends and is disposed after
            // the single line, so each entry is flushed before LogError returns.
            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(Path, string.Format("{0}_{1}.{2}", FileName, Index, Extension)), true))
            {
                // Where keeps the row order, so a configured fieldList chooses which values appear
                // but not their order. For example, a fieldList of user then severity still writes
                // severity first.
                sw.WriteLine(DelimitedBuilder.Construct(errorDictionary.Where(kvp => IncludeFields.Contains(kvp.Key))
                                                        .Select(kvp => kvp.Value).ToList(), Delimiter));
            }

        }

        /// <summary>
        /// Returns false when the directory cannot be created.
        /// </summary>
        public bool LoadConfiguration(XElement xml)
        {
            // The XML is kept even if the directory then cannot be created, so later writes still
            // target that path.
            _configuration = xml;

            // Path falls back to the current directory when not configured.
            if(!Directory.Exists(Path))
            {
                try
                {
                    Directory.CreateDirectory(Path);
                }
                catch (Exception ex)
                {
                    // The error goes only to the console; the caller sees nothing but false.
                    Console.WriteLine(ex);
                    return false;
                }
            }

            return true;
        }
    }
}
