namespace VelreVio {
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using DYMO.DLS.SDK;

    /// <summary>
    /// Shows the configuration dialog for the given printer.
    /// </summary>
    internal delegate bool ShowConfigDialogDelegate(ref IDLSPrinter addinPrinter);
}
