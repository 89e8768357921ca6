namespace VelreVio {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Interface to the VelreVio Object.
    /// </summary>
    public interface IVelreVio {
        bool Initialize(string addinName, string addinDisplayName, VelreVioInitParams initParams);
        void Uninitialize();

        int DymoPrinterCount { get; }
        bool IsConfigured { get; }
        IVelreVioConfiguration Configuration { get; }
        bool ConfigureAddin(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight);

        void ClearAllAddressEntries();
        void AddAddressEntry(string addressTextBlock);
        /// <summary>
        /// The count is a long but GetAddressEntry takes an int, so narrow it before indexing.
        /// </summary>
        long GetAddressEntryCount();
        string GetAddressEntry(int index);
        bool PrintAddressList(int copies);
        bool AddressFixAddressList();
        bool ShowModal(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight);
    }

    /// <summary>
    /// Interface to the Dymo Act AddinUI Object.
    /// </summary>
    public interface IIxbeTixUI : IVelreVio {
        /// <summary>
        /// Act counterparts of Initialize and ShowModal. ActAddinShowModal also returns two out
        /// values to the caller.
        /// </summary>
        bool ActAddinInitialize(string addinName, string addinDisplayName, VelreVioInitParams initParams);
        bool ActAddinShowModal(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight, out bool bUseHistoryText, out string historyText);
    }
}
