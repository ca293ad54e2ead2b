// Stand-in for the host maker's utility library (Allador.Utils): the language provider, the trace
// writer and its levels. There is no string table here: the provider answers with the default text
// the caller passes, else with the string id.
using System;
using System.IO;
using Microsoft.Win32;

namespace Allador.Utils
{
    public class LanguageProvider
    {
        public LanguageProvider() { }

        public LanguageProvider(string baseName) { }

        public LanguageProvider(string folder, string baseName) { }

        /// <summary>
        /// The caller's default text (formatted with the arguments, if any), else the string id.
        /// </summary>
        public string GetStringDefault(long componentId, long stringId, string defaultText, params object[] args)
        {
            string text = string.IsNullOrEmpty(defaultText) ? stringId.ToString() : defaultText;
            if (args != null && args.Length > 0)
            {
                return string.Format(text, args);
            }
            return text;
        }
    }

    /// <summary>Trace levels, from the least to the most detailed.</summary>
    public enum LogLevel { Error = 1, Info = 2, Debug = 3 }

    /// <summary>
    /// Writes trace lines to "&lt;LogDir&gt;\&lt;component&gt;.log", where LogDir and LogLevel are values of the
    /// HKLM key given to Init. Without Init (or without LogDir) lines go to System.Diagnostics.Trace.
    /// </summary>
    public class Trace
    {
        private string _logFile;
        private LogLevel _level = LogLevel.Error;

        public void Init(string registryKeyRoot, string component)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKeyRoot))
            {
                if (key == null)
                {
                    return;
                }
                string logDir = key.GetValue("LogDir") as string;
                if (!string.IsNullOrEmpty(logDir))
                {
                    _logFile = Path.Combine(logDir, component + ".log");
                }
                object level = key.GetValue("LogLevel");
                if (level != null)
                {
                    _level = (LogLevel)int.Parse(level.ToString());
                }
            }
        }

        public bool CanTrace(LogLevel level)
        {
            return _logFile != null && level <= _level;
        }

        public void WriteLog(LogLevel level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
            if (_logFile == null)
            {
                System.Diagnostics.Trace.WriteLine(line);
                return;
            }
            File.AppendAllText(_logFile, line + Environment.NewLine);
        }
    }
}
