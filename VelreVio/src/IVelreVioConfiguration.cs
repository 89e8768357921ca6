namespace VelreVio {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Enumeration that describes a link Label Writer Twin Turbo tray.
    /// </summary>
    [Guid("A84103E1-C4D0-4dbd-A07F-AA186A4FBEE4")]
    public enum LabelWriterTwinTurboTray {
        /// <summary>
        /// Values follow member order, so Continuous is 0, the default of an unset field of this
        /// type.
        /// </summary>
        TwinTurboContinuous,
        TwinTurboLeftTray,
        TwinTurboRightTray,
    }

    /// <summary>
    /// Interface to a Dymo AddinUI Configuration Object.
    /// </summary>
    public interface IVelreVioConfiguration {
        string PrinterName { get; }
        LabelWriterTwinTurboTray TwinTurboTray { get; }
        string LabelFileName { get; }
        string LabelFileDisplayName { get; }
        ILabelObjectNameList ObjectNameList { get; }
        IDataFormat DataFormat { get; }
        IDataFormatList DataFormatList { get; }
        void AddDataFormatFieldName(string FieldName);
        void SetUserDefinedData(string key, string data);
        /// <summary>
        /// The bool reports the lookup result, so read data only when it returns true.
        /// </summary>
        bool GetUserDefinedData(string key, out string data);
        bool EnableQuickPrint { set; get; }
        bool Load();
        bool Save();
    }
}
