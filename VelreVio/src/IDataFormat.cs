namespace VelreVio {
    /// <summary>
    /// Interface to a data format.
    /// </summary>
    public interface IDataFormat {
        string FormatName { set; get; }
        /// <summary>
        /// The format is get-only, so callers change it by editing this list in place.
        /// </summary>
        IFormatElementList Format { get; }
    }
}
