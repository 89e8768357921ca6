/*
 * Tests the library's services around printing: fixing addresses, showing the fix button by market
 * region, following the region and UI language settings, and the recent template list. Region and
 * language come from environment variables that Host.NewJobFolder clears, so each test starts from
 * the defaults and then sets what it needs. Dialog tests attach the User through Watch, so it
 * picks up the dialog the library reports as shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DYMO.DLS;
using VelreVio;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void AddressFixerFixesOneAddressAndAList()
    {
        Host.NewJobFolder();
        string addinName = Host.NewAddinName();
        Host.Configure(addinName, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        // Worked example: lines split by "\n", a comma, a double space and an empty line become
        // upper case, lose the comma, collapse the spaces, drop the empty line and are joined with
        // "\r\n".
        VelreVio.VelreVio addin = Host.Start(addinName, "Claire Dubois\n12, rue de la  Paix\n\n75002 Paris");
        Assert.True(addin.AddressFixAddressList());
        Assert.Equal("CLAIRE DUBOIS\r\n12 RUE DE LA PAIX\r\n75002 PARIS", addin.GetAddressEntry(0));

        // After clearing the list, the fix is applied to every entry, not only the first.
        addin.ClearAllAddressEntries();
        addin.AddAddressEntry("Jean Martin\n3 av. des Tilleuls\n69003 Lyon");
        addin.AddAddressEntry("Robert Chen\n455 Elm Street, Apt 3\nSpringfield, IL 62704");
        Assert.True(addin.AddressFixAddressList());
        Assert.Equal("JEAN MARTIN\r\n3 AV DES TILLEULS\r\n69003 LYON", addin.GetAddressEntry(0));
        Assert.Equal("ROBERT CHEN\r\n455 ELM STREET APT 3\r\nSPRINGFIELD IL 62704", addin.GetAddressEntry(1));
    }

    [Fact]
    public void FixAddressButtonShowsOnlyInFrance()
    {
        Host.NewJobFolder();
        string addinName = Host.NewAddinName();
        Host.Configure(addinName, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        // The same saved configuration is reused; only the region variable changes before each
        // Start.
        foreach (string region in new[] { "France", "United_States" })
        {
            Environment.SetEnvironmentVariable("DYMO_MARKET_REGION", region);
            VelreVio.VelreVio addin = Host.Start(addinName, "Claire Dubois\n75002 Paris", "Jean Martin\n69003 Lyon");
            bool visible = false;
            string fixedText = null;
            using (User user = new User(form =>
            {
                visible = User.Find<Button>(form, "FixAddrrBtn").Visible;
                if (visible)
                {
                    // The edit in the editor is fixed along with the other records.
                    TextBox textBox = User.Find<TextBox>(form, "textBox");
                    textBox.Text = "Claire Dubois\r\n12, rue de la Paix\r\n75002 Paris";
                    // Setting Text from code clears Modified, so it is set again to count as a
                    // typed edit.
                    textBox.Modified = true;
                    User.Click(form, "FixAddrrBtn");
                    fixedText = textBox.Text;
                }
                User.Click(form, "CloseBtn");
            }).Watch(addin))
            {
                Assert.False(addin.ShowModal(false, 0, 0, 0, 0));
            }
            Assert.Equal(region == "France", visible);
            // Outside France the step skips the fix, so fixedText stays null.
            Assert.Equal(region == "France" ? "CLAIRE DUBOIS\r\n12 RUE DE LA PAIX\r\n75002 PARIS" : null, fixedText);
        }
    }

    [Fact]
    public void MarketRegionAndLanguageSelectorFollowTheSettings()
    {
        Host.NewJobFolder();
        // With the region variable cleared, the US region is the default.
        Assert.True(LocalizationSupport.IsUSMarketRegion);
        Environment.SetEnvironmentVariable("DYMO_MARKET_REGION", "France");
        Assert.False(LocalizationSupport.IsUSMarketRegion);

        Environment.SetEnvironmentVariable("DYMO_UI_LANGUAGE", "fr-FR");
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        // The selector switches the thread's UI culture to the configured language for its scope
        // and restores the previous culture when disposed.
        using (new LanguageSelector())
        {
            Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
        }
        Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
        // Clears the region and language variables set here, so later tests start from the
        // defaults.
        Host.NewJobFolder();
    }

    [Fact]
    public void PrintedLabelLeadsTheRecentListAndTheNextDialogOffersIt()
    {
        Host.NewJobFolder();
        // A unique name, so that leading the recent list can only come from this print.
        string recentName = "Recent " + Guid.NewGuid().ToString("N").Substring(0, 8);
        string first = Host.NewAddinName();
        Host.Configure(first, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", recentName, "Address");
        VelreVio.VelreVio addin = Host.Start(first, "A1");
        using (User user = new User(form => User.Click(form, "PrintAndCloseBtn")).Watch(addin))
        {
            Assert.True(addin.ShowModal(false, 0, 0, 0, 0));
        }
        RecentTemplates recent = new RecentTemplates();
        // The recent list is read from the shared file path the application uses.
        recent.Load(App.RecentTemplatesXmlPath);
        Assert.Equal(recentName, recent.First().TemplateName);

        string second = Host.NewAddinName();
        // A second add-in with another template, so the combo box must offer both the recent
        // template and its own.
        Host.Configure(second, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "TwoAddresses", "Two Addresses", "Address1");
        VelreVio.VelreVio next = Host.Start(second, "A2");
        string[] offered = null;
        using (User user = new User(form =>
        {
            offered = User.Find<ComboBox>(form, "mruCmb").Items.Cast<object>().Select(i => i.ToString()).ToArray();
            User.Click(form, "CloseBtn");
        }).Watch(next))
        {
            next.ShowModal(false, 0, 0, 0, 0);
        }
        // The recent template comes first, the configured one is among the items, and the entry
        // for more label files is last.
        Assert.Equal(recentName, offered[0]);
        Assert.Contains("Two Addresses", offered);
        Assert.Equal(Host.Resource("MoreLabelFiles"), offered.Last());
    }
}
