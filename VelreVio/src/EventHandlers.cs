/*
 * Declares internal delegates for managed events; the shown and closed ones take a Form, where the
 * public handlers take a window handle.
 */
namespace VelreVio {
    using System.Windows.Forms;

    /// <summary>
    /// The delegate types for the event handler managed events.
    /// </summary>
    internal delegate void GetAvailableFieldsDelegate();
    internal delegate void ConfigUpdateDelegate();
    internal delegate void GetDefaultFormatsDelegate();
    /// <summary>
    /// Passed by ref, so chained subscribers each see the value the previous one set.
    /// </summary>
    internal delegate void AddinUIHelpDelegate(AddinUIHelpEventSource helpEventSource, ref int helpContextID);
    internal delegate void AddinUIShownDelegate(Form addinUIDlg);
    internal delegate void AddinUIClosedDelegate(Form addinUIDlg);
    internal delegate void AddinConfigUIShownDelegate(Form configUIDlg);
    internal delegate void AddinConfigUIClosedDelegate(Form configUIDlg);

}
