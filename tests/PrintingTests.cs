/*
 * Tests the print path of the label library without its dialog: quick printing of an address list,
 * refusal on an offline printer, and the case with no printers at all. Each test resets its
 * settings and job folder, and most save a configuration with Host.Configure and then start the
 * library with addresses through Host.Start. Results are read from the written job files and from
 * the message box texts the User collects.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VelreVio;
using Xunit;

public class PrintingTests
{
    [Fact]
    public void QuickPrintDealsAddressesRoundRobinOverTheLabelObjects()
    {
        string jobs = Host.NewJobFolder();
        string addinName = Host.NewAddinName();
        // The TwoAddresses template is configured with two label objects, Address1 and Address2,
        // so each label takes two addresses.
        Host.Configure(addinName, "Twin Label Printer", LabelWriterTwinTurboTray.TwinTurboRightTray, "TwoAddresses", "Two Addresses", "Address1", "Address2");
        VelreVio.VelreVio addin = Host.Start(addinName, "A1\r\nStreet 1", "A2", "A3", "A4", "A5");
        // No printers file is set after NewJobFolder, so this count of three comes from the
        // printers the library lists by default.
        Assert.Equal(3, addin.DymoPrinterCount);
        Assert.True(addin.IsConfigured);

        using (User user = new User())
        {
            // The argument is the copy count, and the run must not show any message box.
            Assert.True(addin.PrintAddressList(2));
            Assert.Empty(user.Messages);
        }

        string job = Host.Jobs(jobs).Single();
        Assert.Contains("Printer: Twin Label Printer", job);
        Assert.Contains("Tray: Right", job);
        Assert.Contains("Copies: 2", job);
        // Only the text from the first label on is compared; the header above it holds the
        // printer, tray and copy lines checked before.
        string labels = job.Substring(job.IndexOf("Copy 1, label 1"));
        // Worked example: five addresses dealt two per label give label 1 A1 and A2, label 2 A3
        // and A4, and label 3 A5 and an empty Address2, so three labels. The multi-line first
        // address keeps its two lines.
        string oneRun =
            "Copy {0}, label 1\r\n  Address1:\r\n    A1\r\n    Street 1\r\n  Address2:\r\n    A2\r\n" +
            "Copy {0}, label 2\r\n  Address1:\r\n    A3\r\n  Address2:\r\n    A4\r\n" +
            "Copy {0}, label 3\r\n  Address1:\r\n    A5\r\n  Address2:\r\n    \r\n";
        // Two copies repeat the whole three-label run rather than each label twice, and newlines
        // are normalized before comparing.
        Assert.Equal(string.Format(oneRun, 1) + string.Format(oneRun, 2), labels.Replace(Environment.NewLine, "\r\n"));
    }

    [Fact]
    public void AnOfflinePrinterPrintsNothing()
    {
        string jobs = Host.NewJobFolder();
        // The configured Desk Printer is offline while Hall Printer is online.
        Host.PrintersFile(@"<Printers>
  <Paper Name='Address' Kind='DieCut' Width='3.5' Height='1.125' Categories='Address' />
  <Printer Name='Desk Printer' Driver='Desk' Kind='LabelWriter' Local='true' Online='false' Papers='Address' />
  <Printer Name='Hall Printer' Driver='Hall' Kind='LabelWriter' Local='true' Online='true' Papers='Address' />
</Printers>");
        string addinName = Host.NewAddinName();
        Host.Configure(addinName, "Desk Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        VelreVio.VelreVio addin = Host.Start(addinName, "A1");

        using (User user = new User())
        {
            // "Printer is offline": No keeps the configured printer.
            user.Answer = DialogResult.No;
            // Answering No keeps the offline printer, so PrintAddressList returns false and the
            // message is the printer name followed by the offline text.
            Assert.False(addin.PrintAddressList(1));
            Assert.Equal("Desk Printer " + Host.Resource("PrinterOffline"), user.Messages.Single());
        }
        Assert.Empty(Host.Jobs(jobs));
    }

    [Fact]
    public void WithoutPrintersInitializeFailsAndShowModalAsksForOne()
    {
        Host.NewJobFolder();
        // An empty printer list makes Initialize return false, leaving no printers and no
        // configuration.
        Host.PrintersFile("<Printers />");
        VelreVio.VelreVio addin = new VelreVio.VelreVio();
        VelreVioInitParams initParams = new VelreVioInitParams();
        initParams.showNoPrinterError = true;
        using (User user = new User())
        {
            Assert.False(addin.Initialize(Host.NewAddinName(), "No Printer", initParams));
            Assert.Equal(0, addin.DymoPrinterCount);
            Assert.False(addin.IsConfigured);
            // With no steps queued, the User only reads message boxes; the PrinterRequired text
            // appears twice, once from Initialize and once from ShowModal.
            Assert.False(addin.ShowModal(false, 0, 0, 0, 0));
            Assert.Equal(new[] { Host.Resource("PrinterRequired"), Host.Resource("PrinterRequired") }, user.Messages);
        }
    }
}
