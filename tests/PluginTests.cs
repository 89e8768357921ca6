/*
 * Tests the label add-in as a host application would reach it, both through the bridge class and
 * through the plug-in's menu command. NewBridge saves a configuration under a fresh add-in name
 * and then initializes a bridge with that name. It registers every entry of Fields as an available
 * contact field, and AddRecord fills records against the same table by position. NewHost builds a
 * framework with the same fields and three contacts, then loads the plug-in and logs on. A User
 * created before ShowModal or RunCommand runs its queued steps on the dialog in order and rethrows
 * any step failure when disposed. Printed output is read back as the job files in the folder from
 * Host.NewJobFolder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Contacts;
using Act.UI;
using Act.UI.Core;
using DymoCOMActAddinLib;
using VelreVio;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// The command URN under the tools menu; the tests match it against the menu item's Urn and
    /// pass it to RunCommand.
    /// </summary>
    private const string MenuUrn = "act-ui://com.act/application/menu/tools/PrintLabel";
    /// <summary>
    /// Pairs of internal field name and display name. The order matters twice: AddRecord gives its
    /// i-th value to Fields[i][0], and the menu test expects the display names back in exactly this
    /// order.
    /// </summary>
    private static readonly string[][] Fields =
    {
        new[] { "ContactName", "Contact" }, new[] { "CompanyName", "Company" }, new[] { "Address1", "Address 1" },
        new[] { "Address2", "Address 2" }, new[] { "Address3", "Address 3" }, new[] { "City", "City" },
        new[] { "State", "State" }, new[] { "Zip", "ZIP Code" },
    };

    /// <summary>
    /// Host.NewJobFolder comes first because it also clears the printers file, market region and
    /// language variables. Configure saves under addinName before Initialize is called with that
    /// same name.
    /// </summary>
    private static LabelWriterAddinClass NewBridge(string addinName)
    {
        Host.NewJobFolder();
        Host.Configure(addinName, "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        LabelWriterAddinClass bridge = new LabelWriterAddinClass();
        bridge.Initialize(addinName, "Labels");
        foreach (string[] field in Fields)
        {
            bridge.AddAvailableContactField(field[0], field[1]);
        }
        return bridge;
    }

    /// <summary>
    /// Values map by position and later fields stay unset, so AddRecord(bridge, "Jane Miller",
    /// "Acme") sets only ContactName and CompanyName. More than eight values would run past Fields
    /// and throw.
    /// </summary>
    private static void AddRecord(LabelWriterAddinClass bridge, params string[] values)
    {
        int index = bridge.AddContactRecord();
        for (int i = 0; i < values.Length; i++)
        {
            bridge.AddContactFieldValue(index, Fields[i][0], values[i]);
        }
    }

    [Fact]
    public void RecordsReachTheDialogThroughTheDefaultFormat()
    {
        LabelWriterAddinClass bridge = NewBridge(Host.NewAddinName());
        // The null company and the empty Address2 and Address3 leave no lines in the expected
        // text, and City, State and Zip are joined as "Oakland, CA 94607".
        AddRecord(bridge, "Jane Miller", null, "1200 Harbor Blvd", "", "", "Oakland", "CA", "94607");
        AddRecord(bridge, "Robert Chen", "Chen & Co", "455 Elm Street", "Apt 3", "", "Springfield", "IL", "62704");
        bool isPrinted;
        string text;
        using (User user = new User(
            form =>
            {
                // Steps run one per timer tick in queue order, so NextRecBtn here is what makes
                // the second step see Robert Chen.
                Assert.Equal("Jane Miller\r\n1200 Harbor Blvd\r\nOakland, CA 94607", User.Find<TextBox>(form, "textBox").Text);
                User.Click(form, "NextRecBtn");
            },
            form =>
            {
                Assert.Equal("Robert Chen\r\nChen & Co\r\n455 Elm Street\r\nApt 3\r\nSpringfield, IL 62704", User.Find<TextBox>(form, "textBox").Text);
                User.Click(form, "CloseBtn");
            }))
        {
            // Closing without printing makes ShowModal return false and leaves isPrinted false.
            Assert.False(bridge.ShowModal(0, 0, 1024, 768, out isPrinted, out text));
        }
        Assert.False(isPrinted);
    }

    [Fact]
    public void ShowModalHandsBackTheHistoryTheUserTyped()
    {
        LabelWriterAddinClass bridge = NewBridge(Host.NewAddinName());
        AddRecord(bridge, "Jane Miller", "Acme");
        bool isPrinted;
        string text;
        // The box is checked in one step, and the next step, on a later tick, expects the history
        // group to be visible.
        using (User user = new User(
            form => User.Find<CheckBox>(form, "ActEnableHistoryChk").Checked = true,
            form =>
            {
                Assert.True(User.Find<GroupBox>(form, "ActHistoryCtrlsGrb").Visible);
                User.Find<TextBox>(form, "ActHistoryEdit").Text = " Sent the brochure ";
                User.Click(form, "PrintAndCloseBtn");
            }))
        {
            Assert.True(bridge.ShowModal(0, 0, 1024, 768, out isPrinted, out text));
        }
        Assert.True(isPrinted);
        // The surrounding spaces typed in the edit are gone from the returned text.
        Assert.Equal("Sent the brochure", text);
    }

    /// <summary>
    /// The configuration is saved under "ACT", the name the menu test saves again between logoff
    /// and logon. The contacts are not added to the framework; they come back out so tests can put
    /// them into views.
    /// </summary>
    private static ActApplication NewHost(out LabelWriterAddin plugin, out Contact[] contacts)
    {
        Host.NewJobFolder();
        Host.Configure("ACT", "Label Printer", LabelWriterTwinTurboTray.TwinTurboContinuous, "Address", "Address", "Address");
        ActFramework framework = new ActFramework();
        foreach (string[] field in Fields)
        {
            framework.Contacts.AddField(new ContactFieldDescriptor(field[0], field[1]));
        }
        contacts = new[] { "Jane Miller", "Robert Chen", "Maria Lopez" }.Select(name =>
        {
            Contact contact = new Contact();
            contact["ContactName"] = name;
            contact["City"] = "Springfield";
            return contact;
        }).ToArray();
        ActApplication app = new ActApplication(framework);
        plugin = new LabelWriterAddin();
        // OnLoad runs before Logon, and the menu assertions only hold after the logon.
        plugin.OnLoad(app);
        app.Logon();
        return app;
    }

    [Fact]
    public void MenuItemComesWithLogonAndGoesWithLogoff()
    {
        LabelWriterAddin plugin;
        Contact[] contacts;
        ActApplication app = NewHost(out plugin, out contacts);
        // Single throws unless the tools menu holds exactly one sub-item, the plug-in's button.
        CommandBarControl tools = app.Explorer.CommandBarCollection["Connected Menus"].ControlCollection["act-ui://com.act/application/menu/tools"];
        CommandBarButton item = (CommandBarButton)tools.SubItems.Single();
        Assert.Equal(MenuUrn, item.Urn);
        Assert.Equal("Print DYMO Label", item.Text);
        Assert.Equal(new Size(32, 32), item.MenuImage.Size);
        Assert.Equal(new Size(16, 16), item.ToolbarImage.Size);
        Assert.True(app.IsCommandRegistered(MenuUrn));

        // Logoff must take the item off the menu and unregister the command.
        app.Logoff();
        Assert.Empty(tools.SubItems);
        Assert.False(app.IsCommandRegistered(MenuUrn));

        // The component is initialized again at logon, with the configuration saved meanwhile.
        string jobs = Environment.GetEnvironmentVariable("DYMO_PRINT_FOLDER");
        // A different printer and tray are saved while logged off; the job checked further down
        // names this printer, so the logon reread the configuration.
        Host.Configure("ACT", "Twin Label Printer", LabelWriterTwinTurboTray.TwinTurboLeftTray, "Address", "Address", "Address");
        app.Logon();
        Assert.NotNull(app.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[MenuUrn]);
        Assert.True(app.IsCommandRegistered(MenuUrn));

        // The fields of both logons are offered once each.
        object addinUI = typeof(LabelWriterAddinClass).GetField("_addinUI", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(typeof(LabelWriterAddin).GetField("_labelWriterAddin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin));
        // The delegate fills config.AvailabelFieldNames. Reflection reaches it through the
        // plug-in's private bridge and that bridge's private dialog object, because fields were
        // added at both logons.
        VelreVioConfiguration config = new VelreVioConfiguration(Host.NewAddinName());
        ((Delegate)typeof(VelreVio.VelreVio).GetField("OnGetAvailableFields", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addinUI)).DynamicInvoke(config);
        Assert.Equal(Fields.Select(f => f[1]), config.AvailabelFieldNames);
        // A detail view labels the current contact, so one click on PrintAndCloseBtn prints one
        // job and RunCommand returns true.
        app.CurrentView = new ContactDetailView();
        app.ApplicationState.CurrentContact = contacts[0];
        using (new User(form => User.Click(form, "PrintAndCloseBtn")))
        {
            Assert.True(app.RunCommand(MenuUrn));
        }
        // Single also proves that exactly one job file was written.
        Assert.Contains("Printer: Twin Label Printer", Host.Jobs(jobs).Single());
        app.Logoff();
    }

    [Fact]
    public void PrintingFromTheMenuLabelsTheSelectionAndWritesHistories()
    {
        LabelWriterAddin plugin;
        Contact[] contacts;
        ActApplication app = NewHost(out plugin, out contacts);
        string jobs = Environment.GetEnvironmentVariable("DYMO_PRINT_FOLDER");

        // Only the first and third contacts are in the list view, so they alone get labels and
        // histories.
        app.CurrentView = new ContactListView(new[] { contacts[0], contacts[2] });
        using (new User(
            form => User.Find<CheckBox>(form, "ActEnableHistoryChk").Checked = true,
            form =>
            {
                User.Find<TextBox>(form, "ActHistoryEdit").Text = "Mailed";
                User.Click(form, "PrintAndCloseBtn");
            }))
        {
            Assert.True(app.RunCommand(MenuUrn));
        }
        // The histories come out in selection order, one per labelled contact.
        Assert.Equal(new[] { contacts[0], contacts[2] }, app.ActFramework.Histories.Created.Select(h => h.Contact));
        Assert.All(app.ActFramework.Histories.Created, h => Assert.Equal("Mailed", h.Details));
        Assert.All(app.ActFramework.Histories.Created, h => Assert.Equal("Print DYMO Label", h.Regarding));
        string job = Host.Jobs(jobs).Single();
        Assert.Contains("Jane Miller", job);
        Assert.Contains("Maria Lopez", job);
        // A job names each label as "Copy n, label k", so no "label 3" means only two labels were
        // printed.
        Assert.DoesNotContain("label 3", job);

        // History off: labels but no history; the records of the first click are gone.
        using (new User(
            form => User.Find<CheckBox>(form, "ActEnableHistoryChk").Checked = false,
            form => User.Click(form, "PrintAndCloseBtn")))
        {
            Assert.True(app.RunCommand(MenuUrn));
        }
        // The count stays at two, so the second print added no history.
        Assert.Equal(2, app.ActFramework.Histories.Created.Count);
        // Host.Jobs sorts by file name, and index 1 is taken as the second print.
        Assert.DoesNotContain("label 3", Host.Jobs(jobs)[1]);

        // A detail view labels only the current contact.
        app.CurrentView = new ContactDetailView();
        app.ApplicationState.CurrentContact = contacts[1];
        using (new User(form => User.Click(form, "PrintAndCloseBtn")))
        {
            Assert.True(app.RunCommand(MenuUrn));
        }
        string detailJob = Host.Jobs(jobs)[2];
        Assert.Contains("Robert Chen", detailJob);
        // No "label 2" means the detail view printed a single label.
        Assert.DoesNotContain("label 2", detailJob);
        app.Logoff();
    }
}
