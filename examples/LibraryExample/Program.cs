// The library's start: what a host add-in does with VelreVio. Usage:
//   LibraryExample <host name> <addresses file> show|act|print <copies>|fix|configure
// The addresses file holds one address per block, blocks separated by blank lines.
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VelreVio;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // With fewer than three arguments the program stops with exit code 2 before any library
        // object is created; the copies argument used by print is optional.
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: LibraryExample <host name> <addresses file> show|act|print <copies>|fix|configure");
            return 2;
        }
        VelreVio.VelreVio addin = new VelreVio.VelreVio();
        VelreVioInitParams initParams = new VelreVioInitParams();
        initParams.showPasteBtn = true;
        initParams.allowQuickPrintConfig = true;
        initParams.showNoPrinterError = true;
        // The host name argument is passed as both the add-in name and its display name, and the
        // printed result does not stop the steps below from running.
        Console.WriteLine("Initialize: {0}", addin.Initialize(args[0], args[0], initParams));

        // Line endings are first turned into LF so the pattern also finds blank lines in CRLF
        // files; a line of only whitespace also separates blocks, so "A\nB\n \nC" gives the two
        // entries "A\nB" and "C", and a file ending in "C\n\n" adds a final empty entry.
        foreach (string block in Regex.Split(File.ReadAllText(args[1]).Replace("\r\n", "\n"), @"\n\s*\n"))
        {
            addin.AddAddressEntry(block);
        }
        Console.WriteLine("Addresses: {0}", addin.GetAddressEntryCount());

        // The primary screen's bounds stand in for the host window's position and size in both
        // modal calls below.
        Rectangle screen = Screen.PrimaryScreen.Bounds;
        // An action word that matches no case runs nothing here and goes straight on to the report
        // below.
        switch (args[2])
        {
            case "show":
                Console.WriteLine("ShowModal: {0}", addin.ShowModal(true, screen.X, screen.Y, screen.Width, screen.Height));
                break;
            case "act":
                bool useHistory;
                string historyText;
                Console.WriteLine("ActAddinShowModal: {0}", addin.ActAddinShowModal(true, screen.X, screen.Y, screen.Width, screen.Height, out useHistory, out historyText));
                Console.WriteLine("Use history: {0}", useHistory);
                Console.WriteLine("History text: {0}", historyText);
                break;
            case "print":
                // Copies default to 1 when no fourth argument is given; a value that is not an
                // integer makes int.Parse throw.
                Console.WriteLine("PrintAddressList: {0}", addin.PrintAddressList(args.Length > 3 ? int.Parse(args[3]) : 1));
                break;
            case "fix":
                Console.WriteLine("AddressFixAddressList: {0}", addin.AddressFixAddressList());
                // After the fix, each entry is read back by index and printed under a number
                // counted from 1.
                for (int i = 0; i < addin.GetAddressEntryCount(); i++)
                {
                    Console.WriteLine("--- {0}{1}{2}", i + 1, Environment.NewLine, addin.GetAddressEntry(i));
                }
                break;
            case "configure":
                try
                {
                    // A TypeLoadException from this call is reported with its message, and the
                    // program goes on to print the configuration.
                    Console.WriteLine("ConfigureAddin: {0}", addin.ConfigureAddin(false, 0, 0, 0, 0));
                }
                catch (TypeLoadException ex)
                {
                    Console.WriteLine("ConfigureAddin: the configuration dialog needs WPF: {0}", ex.Message);
                }
                break;
        }

        // The configuration is read only after the chosen action has run, so the report shows the
        // state that action left behind.
        IVelreVioConfiguration config = addin.Configuration;
        Console.WriteLine("Printers: {0}", addin.DymoPrinterCount);
        Console.WriteLine("IsConfigured: {0}", addin.IsConfigured);
        Console.WriteLine("Printer: {0}, tray: {1}", config.PrinterName, config.TwinTurboTray);
        Console.WriteLine("Label: {0} ({1})", config.LabelFileDisplayName, config.LabelFileName);
        // Label objects are listed by index through ObjectName, in the order the name list holds
        // them.
        for (int i = 0; i < config.ObjectNameList.Count; i++)
        {
            Console.WriteLine("Label object: {0}", config.ObjectNameList.ObjectName(i));
        }
        addin.Uninitialize();
        return 0;
    }
}
