// Stand-in for the DYMO.Common helper library of the label software: text and XML helpers, exception
// formatting and the Windows activation context (nothing to activate off Windows).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace DYMO.Common
{
    public enum PaperOrientation
    {
        Landscape,
        Portrait,
    }

    public static class Tools
    {
        /// <summary>Splits text at CRLF, LF or CR.</summary>
        public static List<string> SeparateStringToLines(string text)
        {
            return new List<string>((text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
        }

        public static void LoadXmlFromFile(XmlDocument doc, string fileName)
        {
            doc.Load(fileName);
        }
    }

    public static class ExceptionUtils
    {
        public static string GetExceptionTraceInfo(Exception ex)
        {
            return ex == null ? string.Empty : ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
        }
    }

    /// <summary>Activates a side-by-side manifest on Windows; there is nothing to activate here.</summary>
    public sealed class ActivationContextHelper : IDisposable
    {
        public ActivationContextHelper(string manifestFileName)
        {
            Trace.TraceInformation("Activation context not used for {0}", manifestFileName);
        }

        public void Dispose()
        {
        }
    }
}
