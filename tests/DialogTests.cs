/*
 * Drives the add-in's modal print dialog from start to finish. Each test makes a fresh job folder
 * and add-in name through Host, configures the add-in, and starts it with address records. It then
 * hands User a series of steps that run against the dialog in turn, finding controls by name and
 * clicking buttons. Afterwards the tests check one of three results: the print jobs written to the
 * folder, the settings saved on close, or the help and close events raised to the host.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelreVio;
using Xunit;

public class DialogTests
{
    [Fact]
    public void PrintDialogBrowsesRecordsAndPrintsTheEditedText()
    {
        string jobs = Host.NewJobFolder();
        string addinName = Host.NewAddinName();
        Host.Configure(addinName, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        Directory.CreateDirectory(Path.GetDirectoryName(DYMO.DLS.PrinterSettings.SettingsFileName));
        // Records that the twin printer last had the Address label on its right roll; the third
        // step relies on this to get Tray: Right in its job.
        File.WriteAllText(DYMO.DLS.PrinterSettings.SettingsFileName, "<PrinterSettings><Printer Name=\"Twin Label Printer\" Roll=\"Right\" InsertedLabel=\"Address\" /></PrinterSettings>");
        // Three records, so the dialog opens on A1 with Previous disabled and can step to A2.
        VelreVio.VelreVio addin = Host.Start(addinName, "A1", "A2", "A3");
        using (User user = new User(
            form =>
            {
                Assert.Equal("A1", User.Find<TextBox>(form, "textBox").Text);
                Assert.False(User.Find<Button>(form, "PrevRecBtn").Enabled);
                User.Click(form, "NextRecBtn");
            },
            form =>
            {
                TextBox textBox = User.Find<TextBox>(form, "textBox");
                Assert.Equal("A2", textBox.Text);
                Assert.True(User.Find<Button>(form, "PrevRecBtn").Enabled);
                textBox.Text = "A2 edited";
                // Modified is set along with Text, as a typed edit would set it; both jobs below
                // expect the edited text for record 2.
                textBox.Modified = true;
                User.Click(form, "TestPrintBtn");
            },
            form =>
            {
                // The printer picked in the combo gets the roll that last held this label on it.
                ComboBox printers = User.Find<ComboBox>(form, "printerNameCmb");
                printers.SelectedItem = printers.Items.Cast<object>().Single(p => p.ToString() == "Twin Label Printer");
                // Setting SelectedItem from code does not raise SelectionChangeCommitted, which
                // WinForms raises only for user choices, so its handler is invoked through
                // reflection.
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(printers, new object[] { EventArgs.Empty });
                User.Click(form, "PrintAndCloseBtn");
            }).Watch(addin))
        {
            Assert.True(addin.ShowModal(false, 0, 0, 0, 0));
        }
        // Two jobs are expected: the test print, then the one from Print and Close.
        string[] printed = Host.Jobs(jobs);
        Assert.Equal(2, printed.Length);
        // The test print holds one label, the edited record. Newlines are normalised to CRLF so
        // the check holds on any platform.
        Assert.Contains("label 1\r\n  Address:\r\n    A2 edited\r\n", printed[0].Replace(Environment.NewLine, "\r\n"));
        Assert.DoesNotContain("label 2", printed[0]);
        // The second job goes to the twin printer's right tray, with label 2 still edited and
        // label 3 as given.
        string job = printed[1];
        Assert.Contains("Printer: Twin Label Printer", job);
        Assert.Contains("Tray: Right", job);
        Assert.Contains("label 2\r\n  Address:\r\n    A2 edited\r\n", job.Replace(Environment.NewLine, "\r\n"));
        Assert.Contains("label 3\r\n  Address:\r\n    A3\r\n", job.Replace(Environment.NewLine, "\r\n"));
    }

    [Fact]
    public void WithOneRecordTheRecordRowIsHidden()
    {
        Host.NewJobFolder();
        string addinName = Host.NewAddinName();
        Host.Configure(addinName, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        VelreVio.VelreVio addin = Host.Start(addinName, "A1");
        using (User user = new User(form =>
        {
            Assert.False(User.Find<Button>(form, "PrevRecBtn").Visible);
            Assert.False(User.Find<Button>(form, "NextRecBtn").Visible);
            Assert.False(User.Find<Button>(form, "TestPrintBtn").Visible);
            // With the record row hidden, the text box reaches down to the bottom of the hidden
            // Test Print button.
            Assert.Equal(User.Find<Button>(form, "TestPrintBtn").Bottom, User.Find<TextBox>(form, "textBox").Bottom);
            User.Click(form, "CloseBtn");
        }).Watch(addin))
        {
            // Closing with CloseBtn makes ShowModal return false.
            Assert.False(addin.ShowModal(false, 0, 0, 0, 0));
        }
        string width;
        VelreVioConfiguration saved = new VelreVioConfiguration(addinName);
        // Even without printing, closing saves the dialog width as user data under the add-in
        // name.
        Assert.True(saved.Load() && saved.GetUserDefinedData("dialog_width", out width));
    }

    [Fact]
    public void HostEventsReachTheHost()
    {
        Host.NewJobFolder();
        string addinName = Host.NewAddinName();
        Host.Configure(addinName, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        VelreVio.VelreVio addin = new VelreVio.VelreVio();
        VelreVioInitParams initParams = new VelreVioInitParams();
        initParams.useDataFormats = true;
        Assert.True(addin.Initialize(addinName, addinName, initParams));
        addin.AddAddressEntry("A1");
        // The handler is attached after Initialize, and the next read of DataFormat yields the
        // format it adds.
        addin.OnGetDefaultDataFormats += config =>
        {
            DataFormat format = new DataFormat();
            format.FormatName = "Default";
            config.DataFormatList.AddDataFormat(format);
        };
        Assert.Equal("Default", addin.Configuration.DataFormat.FormatName);

        int[] topics = { 4321, 0 };
        int asked = 0;
        IntPtr closed = IntPtr.Zero;
        // The first help request answers topic 4321 and the second answers 0; asked counts the
        // requests.
        addin.OnAddinUIHelp += (AddinUIHelpEventSource source, out int helpContextID) => helpContextID = topics[asked++];
        addin.OnAddinUIClosed += handle => closed = handle;
        MethodInfo helpButton = typeof(Form).GetMethod("OnHelpButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance);
        IntPtr shown = IntPtr.Zero;
        using (User user = new User(
            form => { shown = form.Handle; helpButton.Invoke(form, new object[] { new CancelEventArgs() }); },
            form => helpButton.Invoke(form, new object[] { new CancelEventArgs() }),
            form => User.Click(form, "CloseBtn")).Watch(addin))
        {
            addin.ShowModal(false, 0, 0, 0, 0);
            // Only the request that answered 0 shows a message, the NoHelpTopic resource.
            Assert.Equal(new[] { Host.Resource("NoHelpTopic") }, user.Messages);
        }
        Assert.Equal(2, asked);
        // The close event passes the handle of the form that was shown.
        Assert.Equal(shown, closed);
        string helpLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DYMO", "Help.log");
        // Topic 4321 from the first request is expected at the end of the last line of Help.log.
        Assert.EndsWith("topic 4321", File.ReadAllLines(helpLog).Last());
    }
}
