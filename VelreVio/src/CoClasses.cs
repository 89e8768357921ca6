namespace VelreVio {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Help event handlers
    /// </summary>
    [ComVisible(false)]
    public delegate void AddinUIHelpEventHandler(AddinUIHelpEventSource helpEventSource, out int helpContextID);

    /// <summary>
    /// Notification event handlers
    /// </summary>
    [ComVisible(false)]
    public delegate void AddinUIShownEventHandler(IntPtr wndHandle);

    /// <summary>
    /// Notification event handlers
    /// </summary>
    [ComVisible(false)]
    public delegate void AddinUIClosedEventHandler(IntPtr wndHandle);

    /// <summary>
    /// Notification event handlers
    /// </summary>
    [ComVisible(false)]
    public delegate void AddinConfigUIShownEventHandler(IntPtr wndHandle);

    /// <summary>
    /// Notification event handlers
    /// </summary>
    [ComVisible(false)]
    public delegate void AddinConfigUIClosedEventHandler(IntPtr wndHandle);

}
