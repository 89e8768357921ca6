// The plug-in's start: does the CRM host's part around LabelWriterAddin. Usage:
//   HostExample <contacts file> [contact number ...]
// The contacts file is tab-separated: a header of field display names, then one contact a line.
// With contact numbers (from 1), a contact list view with those contacts selected is shown;
// without, a detail view on the first contact.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.UI;
using Act.UI.Core;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: HostExample <contacts file> [contact number ...]");
            return 2;
        }
        string[] lines = File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0).ToArray();
        string[] header = lines[0].Split('\t');
        ActFramework framework = new ActFramework();
        foreach (string displayName in header)
        {
            framework.Contacts.AddField(new ContactFieldDescriptor(displayName.Replace(" ", string.Empty), displayName));
        }
        Contact[] contacts = lines.Skip(1).Select(line =>
        {
            Contact contact = new Contact();
            string[] values = line.Split('\t');
            for (int i = 0; i < header.Length && i < values.Length; i++)
            {
                contact[header[i].Replace(" ", string.Empty)] = values[i];
            }
            return contact;
        }).ToArray();

        // Load the plug-in as the host does: every IPlugin type of the plug-in assembly.
        ActApplication app = new ActApplication(framework);
        Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LabelWriterAddin.dll"));
        IPlugin plugin = (IPlugin)Activator.CreateInstance(assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t)));
        plugin.OnLoad(app);
        app.Logon();

        if (args.Length > 1)
        {
            app.CurrentView = new ContactListView(args.Skip(1).Select(n => contacts[int.Parse(n) - 1]));
        }
        else
        {
            app.CurrentView = new ContactDetailView();
            app.ApplicationState.CurrentContact = contacts[0];
        }

        CommandBarControl tools = app.Explorer.CommandBarCollection["Connected Menus"].ControlCollection["act-ui://com.act/application/menu/tools"];
        CommandBarControl item = tools.SubItems.First(c => c.Text == "Print DYMO Label");
        Console.WriteLine("Clicking Tools > {0}", item.Text);
        app.RunCommand(item.Urn);

        foreach (History history in framework.Histories.Created)
        {
            Console.WriteLine("History: {0} | {1} | {2}", history.Contact["Contact"], history.Regarding, history.Details);
        }
        Console.WriteLine("Histories: {0}", framework.Histories.Created.Count);
        app.Logoff();
        Console.WriteLine("Menu item gone after logoff: {0}", app.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[item.Urn] == null && !app.IsCommandRegistered(item.Urn));
        plugin.OnUnLoad();
        return 0;
    }
}
