/*
 * Declares an enumeration of help-event sources and a struct of four boolean init flags, each
 * given a fixed GUID for COM.
 */
namespace VelreVio {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Enumeration that describes the source of the help event.
    /// </summary>
    [Guid("4CA802BB-69F6-485b-A2DD-77A0007EB2DA")]
    public enum AddinUIHelpEventSource {
        AddinUIDialog,
        ConfigurationDialog,
        SelectLabelTemplateDialog,
        EditDataFormatDialog,
    }

    /// <summary>
    /// A default instance has every flag false, since bool fields start out false.
    /// </summary>
    [Guid("AE8FD7C0-14F2-4caa-811C-1A988D5B4793")]
    public struct VelreVioInitParams {
        public bool useDataFormats;
        public bool showPasteBtn;
        public bool allowQuickPrintConfig;
        public bool showNoPrinterError;
    }
}
