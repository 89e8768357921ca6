/*
 * Declares the dispatch-only event interface that COM clients implement to get configuration, help
 * and dialog shown/closed notifications, plus delegate types for the four configuration events.
 */
namespace VelreVio {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The events from the Dymo AddinUI object.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("6A6B76FC-B133-4aaa-AE77-56328724B93D")]
    public interface IVelreVioEvents {
        /// <summary>
        /// These DispIds are how late-bound COM sinks identify each event, so they must stay
        /// unchanged and unique.
        /// </summary>
        [DispId(110101)] void OnGetAvailableFields(VelreVioConfiguration config);
        [DispId(110102)] void OnGetDefaultDataFormats(VelreVioConfiguration config);
        [DispId(110103)] void OnConfigurationDataFormatChanged(VelreVioConfiguration config);
        [DispId(110104)] void OnConfigurationChanged(VelreVioConfiguration config);
        /// <summary>
        /// helpContextID is out here, whereas the internal AddinUIHelpDelegate takes it by ref; a
        /// sink must assign it before returning.
        /// </summary>
        [DispId(110105)] void OnAddinUIHelp(AddinUIHelpEventSource helpEventSource, out int helpContextID);
        /// <summary>
        /// These four pass a raw window handle rather than the Form that the internal delegates
        /// carry.
        /// </summary>
        [DispId(110106)] void OnAddinUIShown(IntPtr wndHandle);
        [DispId(110107)] void OnAddinUIClosed(IntPtr wndHandle);
        [DispId(110108)] void OnAddinConfigUIShown(IntPtr wndHandle);
        [DispId(110109)] void OnAddinConfigUIClosed(IntPtr wndHandle);
    }

    /// <summary>
    /// These delegates are hidden from COM and serve only managed subscribers. COM clients get the
    /// same calls through IVelreVioEvents.
    /// </summary>
    [ComVisible(false)]
    public delegate void GetAvailableFieldsEventHandler(VelreVioConfiguration config);
    [ComVisible(false)]
    public delegate void GetDefaultDataFormatsEventHandler(VelreVioConfiguration config);
    [ComVisible(false)]
    public delegate void ConfigDataFormatChangedEventHandler(VelreVioConfiguration config);
    [ComVisible(false)]
    public delegate void ConfigChangedEventHandler(VelreVioConfiguration config);

}
