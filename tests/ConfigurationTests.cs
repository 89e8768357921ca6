/*
 * Checks that a configuration saved under one add-in name is read back whole by a second instance
 * with the same name. The round trip covers the printer, tray, label file and its display name,
 * object names, data formats with each element's type and data, user-defined data and quick print.
 * Loading a name that was never saved must report failure.
 */
using System;
using VelreVio;
using Xunit;

public class ConfigurationTests
{
    [Fact]
    public void SaveThenLoadByAnotherInstanceKeepsEverySetting()
    {
        // A GUID in the name keeps this run's settings apart from those of earlier runs, so Load
        // reads only what this run saved.
        string addinName = "Config Test " + Guid.NewGuid().ToString("N");
        VelreVioConfiguration saved = new VelreVioConfiguration(addinName);
        saved.PrinterName = "Twin Label Printer";
        saved.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboRightTray;
        saved.LabelFileName = "/labels/two.label";
        saved.LabelFileDisplayName = "Two Addresses";
        saved.ObjectNameList.AddObjectName("Address1");
        saved.ObjectNameList.AddObjectName("Address2");
        DataFormat format = new DataFormat();
        format.FormatName = "Mailing";
        format.Format.AddFormatElement(new FormatElement(FormatElementType.FieldNameElement, "City"));
        // The caret and comma are literal data; the round trip must return them unchanged.
        format.Format.AddFormatElement(new FormatElement(FormatElementType.StringLiteralElement, "^, "));
        // A line break carries an empty string, and only its type is checked after loading.
        format.Format.AddFormatElement(new FormatElement(FormatElementType.LineBreakElement, string.Empty));
        saved.DataFormatList.AddDataFormat(format);
        // The selected format is also the list's first entry, so both the selection and the list
        // are checked after loading.
        saved.DataFormat = format;
        saved.SetUserDefinedData("dialog_x", "120");
        saved.EnableQuickPrint = true;
        Assert.True(saved.Save());

        // This new instance holds none of the saved instance's state in memory, so every value
        // asserted below has to come through Save and Load.
        VelreVioConfiguration read = new VelreVioConfiguration(addinName);
        Assert.True(read.Load());
        Assert.Equal("Twin Label Printer", read.PrinterName);
        Assert.Equal(LabelWriterTwinTurboTray.TwinTurboRightTray, read.TwinTurboTray);
        Assert.Equal("/labels/two.label", read.LabelFileName);
        Assert.Equal("Two Addresses", read.LabelFileDisplayName);
        Assert.Equal(2, read.ObjectNameList.Count);
        Assert.Equal("Address2", read.ObjectNameList.ObjectName(1));
        Assert.Equal("Mailing", read.DataFormat.FormatName);
        IFormatElementList elements = read.DataFormatList.GetDataFormat(0).Format;
        Assert.Equal(3, elements.Count);
        Assert.Equal(FormatElementType.FieldNameElement, elements.GetFormatElement(0).ElementType);
        Assert.Equal("City", elements.GetFormatElement(0).ElementData);
        Assert.Equal(FormatElementType.StringLiteralElement, elements.GetFormatElement(1).ElementType);
        Assert.Equal("^, ", elements.GetFormatElement(1).ElementData);
        Assert.Equal(FormatElementType.LineBreakElement, elements.GetFormatElement(2).ElementType);
        string data;
        Assert.True(read.GetUserDefinedData("dialog_x", out data));
        Assert.Equal("120", data);
        Assert.True(read.EnableQuickPrint);

        Assert.False(new VelreVioConfiguration("Never Saved " + Guid.NewGuid().ToString("N")).Load());
    }
}
