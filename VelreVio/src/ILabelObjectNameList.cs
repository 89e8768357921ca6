namespace VelreVio {
    using System;

    /// <summary>
    /// Interface to a Dymo AddinUI Configuration Object Name List.
    /// </summary>
    public interface ILabelObjectNameList {
        /// <summary>
        /// Names are addressed only by position, with no lookup by name.
        /// </summary>
        int Count { get; }
        string ObjectName(int index);
        void AddObjectName(string name);
        void RemoveObjectName(int index);
        void Clear();
    }
}
