namespace VelreVio {
    /// <summary>
    /// Interface to a collection of data format elements
    /// </summary>
    public interface IDataFormatList {
        int Count { get; }
        IDataFormat GetDataFormat(int index);
        void SetDataFormat(int index, IDataFormat format);
        /// <summary>
        /// This is the only name-based member; the rest address formats by position.
        /// </summary>
        int IndexOfDataFormat(string name);
        void AddDataFormat(IDataFormat format);
        void RemoveDataFormat(int index);
        void Clear();
    }
}
