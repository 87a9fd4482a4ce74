/*
 * Checks the logging layer in two parts. LogManager, configured from App.config, is expected to
 * pass every LogError overload to the registered handler and adapters. TextLogAdapter is expected
 * to write delimited rows, filter by severity and roll over to numbered files. RecordingAdapter
 * captures the method and severity of each call. WriteRows drives a TextLogAdapter in a fresh
 * temporary folder and returns the first two characters of each row, grouped by file. The first
 * fact depends on LogManager's static registrations and a relative 'logs' folder, so it deletes
 * that folder before logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Logging;
using Xunit;

namespace Mivenor.Common.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Stores 'method:severity' for each call, showing which method name and severity every
        /// overload passed on. LoadConfiguration accepts any XML.
        /// </summary>
        class RecordingAdapter : ILogAdapter
        {
            public readonly List<string> Rows = new List<string>();
            public Severities ErrorLevel { get; set; }
            public bool LoadConfiguration(XElement xml) { return true; }

            public void LogError(string machineName, string user, string application, string assembly, string className, string method, Severities severity, string exceptionText, string errorMessage, params string[] messageParameters)
            {
                Rows.Add(method + ":" + severity);
            }
        }

        [Fact]
        public void LogManagerConfiguredFromAppConfigSendsEveryOverloadToItsAdapters()
        {
            if (Directory.Exists("logs")) Directory.Delete("logs", true);
            var handled = new List<string>();
            var recorder = new RecordingAdapter();
            // The handler records only the application argument, showing which calls carry the
            // configured application name and which fall back to 'Null'.
            LogManager.RegisterErrorHandler((machine, user, application, assembly, className, method, severity, exceptionText, errorMessage, parameters) => handled.Add(application));
            LogManager.RegisterLogAdapter(recorder);

            var ex = new Exception("outer", new Exception("inner"));
            LogManager.LogError("asm", "cls", "Save", Severities.Low, "text");
            // Overloads that take only an exception are expected to report 'Null' for method and
            // application, and Low when no severity is given. The file row carries the inner
            // exception's message.
            LogManager.LogError(ex);
            LogManager.LogError(ex, Severities.High);
            // The format arguments fill the message, so the row ends with 'failed x' in place of
            // the inner text.
            LogManager.LogError(ex, Severities.Moderate, "failed {0}", "x");
            LogManager.LogError("asm", "cls", "Load", Severities.Critical, "text", "id {0}", "7");
            // The identical repeat is expected to add nothing: the recorder, the handler and the
            // file each show a single Load entry, so seven outputs come from eight calls.
            LogManager.LogError("asm", "cls", "Load", Severities.Critical, "text", "id {0}", "7");
            // A message containing braces but no arguments is expected to pass through unformatted
            // rather than fail.
            LogManager.LogError(new Exception("outer", new Exception("no {key}")));
            // A null parameter array is also accepted, and the row then ends with an empty last
            // field.
            LogManager.LogError("asm", "cls", "Drop", Severities.High, "text", null);

            Assert.Equal(new[] { "Save:Low", "Null:Low", "Null:High", "Null:Moderate", "Load:Critical", "Null:Low", "Drop:High" }, recorder.Rows);
            Assert.Equal(new[] { "CommonTests", "Null", "Null", "Null", "CommonTests", "Null", "CommonTests" }, handled);
            // Each expected row has four semicolon-separated fields, starting with severity,
            // application and method, one row per logged call in order. Only the _0 file is read,
            // so all seven rows fit in it.
            Assert.Equal(new[] { "Low;CommonTests;Save;", "Low;Null;Null;inner", "High;Null;Null;inner", "Moderate;Null;Null;failed x", "Critical;CommonTests;Load;id 7",
                                 "Low;Null;Null;no {key}", "High;CommonTests;Drop;" },
                File.ReadAllLines(Path.Combine("logs", "configured_0.log")));
            // Two more configured adapters write default-named files into subfolders b and c, so
            // every adapter is expected to receive output.
            Assert.True(File.Exists(Path.Combine("logs", "b", "errorLog_0.log")) && File.Exists(Path.Combine("logs", "c", "errorLog_0.log")));
        }

        /// <summary>
        /// Configures a TextLogAdapter with a new temporary path, the fields method and
        /// exceptionText, and the extra XML passed in. It then logs one entry per severity, named
        /// M0, M1 and so on, each with 1500 characters of exception text. LoadConfiguration must
        /// create the folder, because the next line writes into it.
        /// </summary>
        static string[][] WriteRows(string configuration, params Severities[] severities)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var adapter = new TextLogAdapter();
            adapter.LoadConfiguration(XElement.Parse("<c><path>" + dir + "</path><fieldList><f>method</f><f>exceptionText</f></fieldList>" + configuration + "</c>"));
            // A file of the same base name that is none of the adapter's numbered files.
            File.WriteAllText(Path.Combine(dir, "errorLog.log"), "");
            for (int i = 0; i < severities.Length; i++)
                adapter.LogError("machine", "user", "app", "asm", "cls", "M" + i, severities[i], new string('x', 1500), "");
            // Files errorLog_0 to errorLog_2 are read until the first missing one. Keeping two
            // characters of each line leaves just the method name, showing which entries landed in
            // which file.
            var files = Enumerable.Range(0, 3).Select(i => Path.Combine(dir, "errorLog_" + i + ".log")).TakeWhile(File.Exists);
            var rows = files.Select(f => File.ReadAllLines(f).Select(l => l.Substring(0, 2)).ToArray()).ToArray();
            Directory.Delete(dir, true);
            return rows;
        }

        [Fact]
        public void TextLogAdapterAppendsRowsUntilTheSizeLimitThenStartsTheNextFile()
        {
            // With sizeLimit 3 and four entries, the first file is expected to take M0 to M2, and
            // M3 to start errorLog_1.
            var rows = WriteRows("<sizeLimit>3</sizeLimit>", Severities.High, Severities.High, Severities.High, Severities.High);

            Assert.Equal(new[] { new[] { "M0", "M1", "M2" }, new[] { "M3" } }, rows);
        }

        [Fact]
        public void TextLogAdapterSkipsEntriesBelowTheConfiguredErrorLevel()
        {
            // Only Critical (M1) and High (M3) reach the file, so errorLevel High keeps entries at
            // or above High. Both land in the first file.
            var rows = WriteRows("<errorLevel>High</errorLevel>", Severities.Low, Severities.Critical, Severities.Moderate, Severities.High);

            Assert.Equal(new[] { new[] { "M1", "M3" } }, rows);
        }

        [Fact]
        public void TextLogAdapterWithoutPathWritesToTheCurrentDirectory()
        {
            var fileName = "nopath" + Guid.NewGuid().ToString("N");
            var adapter = new TextLogAdapter();
            // Without a path element the file is written relative to the working directory, named
            // fileName followed by '_0.log'. The unique name keeps separate runs from colliding.
            adapter.LoadConfiguration(XElement.Parse("<c><fileName>" + fileName + "</fileName><delimiter>|</delimiter></c>"));

            adapter.LogError("machine", "user", "app", "asm", "cls", "Run", Severities.High, "text", "message {0}", "1");

            var file = fileName + "_0.log";
            // Without a fieldList, every field is written in this order, joined by the configured
            // delimiter: severity, machine, user, application, assembly, class, method, formatted
            // message, exception text.
            Assert.Equal("High|machine|user|app|asm|cls|Run|message 1|text", File.ReadAllText(file).TrimEnd());
            File.Delete(file);
        }
    }
}
