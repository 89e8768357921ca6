namespace VelreVio {
    using System;
    using System.Runtime.InteropServices;


    /// <summary>
    /// Enumeration that describes a type of a data format element.
    /// </summary>
    [Guid("2FB2CFB3-07B8-4b62-B4B0-E5DB40DACA4E")]
    public enum FormatElementType {
        /// <summary>
        /// With no explicit values these are 0, 1, 2 in member order, so inserting or reordering
        /// members changes the stored numbers.
        /// </summary>
        StringLiteralElement,
        FieldNameElement,
        LineBreakElement,

    }

    /// <summary>
    /// Interface to a data format element.
    /// </summary>
    public interface IFormatElement {
        FormatElementType ElementType { set; get; }
        String ElementData { set; get; }
    }

    /// <summary>
    /// Interface to a collection of format elements.
    /// </summary>
    public interface IFormatElementList {
        int Count { get; }
        IFormatElement GetFormatElement(int index);
        void SetFormatElement(int index, IFormatElement element);
        void AddFormatElement(IFormatElement element);
        void RemoveFormatElement(int index);
        void Clear();
    }
}
