namespace AddressFixerLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Values must match the COM type library this type mirrors. They are not contiguous
    /// (InvalidZip 11, InvalidState 12), so never renumber them.
    /// </summary>
    public enum FixResultEnum {
        
        FixResult_ConnectionError = 1,
        
        FixResult_DownloadingError = 2,
        
        FixResult_UnexpectedServerResult = 3,
        
        FixResult_InvalidAddress = 10,
        
        FixResult_InvalidState = 12,
        
        FixResult_InvalidZip = 11,
        
        FixResult_InvalidCity = 13,
        
        FixResult_AddressNotFound = 21,
        
        FixResult_MultipleMatches = 22,
        
        FixResult_StreetAddressDoesNotMatch = 25,
        
        FixResult_ExactMatch = 31,
        
        FixResult_DefaultMatch = 32,
    }
    
    /// <summary>
    /// This is a COM interface, built in its own assembly so that the fixer and the library share
    /// it. The GUID, member order and DispIds must match the type library exactly.
    /// </summary>
    [ComImport()]
    [GuidAttribute("9FCA22BE-6655-477C-8EC1-8DC472C38C96")]
    public interface IFixedAddress {
        FixResultEnum Result {
            [DispId(1)]
            get;
        }

        bool IsExactMatchAddressValid {
            [DispId(2)]
            get;
        }
        
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispId(8)]
        string GetExactAddress();
    }
}
