// Stand-in for the CRM host's plug-in SDK (Act.UI, Act.UI.Core, Act.Framework.*). The host program
// is not rebuilt: this holds the state a plug-in touches (contacts and their field descriptors, the
// current view and contact, the "Connected Menus" command bar, the registered commands, the logon
// events, the window bounds and the histories created), and lets a host program drive it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.UI.Core;

namespace Act.UI
{
    public delegate void CommandHandler(string text);

    public enum RegisterType
    {
        OnMenu,
    }

    public interface IPlugin
    {
        void OnLoad(ActApplication app);
        void OnUnLoad();
    }

    public class ApplicationState
    {
        public Contact CurrentContact { get; set; }
    }

    public class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            ControlCollection = new CommandBarControlCollection();
        }

        public string Name { get; private set; }
        public CommandBarControlCollection ControlCollection { get; private set; }
    }

    public class CommandBarCollection
    {
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        internal CommandBarCollection()
        {
            CommandBar menus = new CommandBar("Connected Menus");
            foreach (string menu in new[] { "File", "Edit", "View", "Lookup", "Contacts", "Groups", "Companies", "Schedule", "Write", "Reports", "Tools", "Help" })
            {
                menus.ControlCollection.Add(new CommandBarControl(menu, "act-ui://com.act/application/menu/" + menu.ToLowerInvariant()));
            }
            _bars.Add(menus);
        }

        public CommandBar this[string name]
        {
            get { return _bars.FirstOrDefault(b => b.Name == name); }
        }
    }

    public class Explorer
    {
        internal Explorer()
        {
            CommandBarCollection = new CommandBarCollection();
        }

        public CommandBarCollection CommandBarCollection { get; private set; }
    }

    /// <summary>The host application as a plug-in sees it.</summary>
    public class ActApplication
    {
        private readonly Dictionary<string, CommandHandler> _commands = new Dictionary<string, CommandHandler>();

        public ActApplication(ActFramework framework)
        {
            ActFramework = framework;
            ApplicationState = new ApplicationState();
            Explorer = new Explorer();
            Width = 1024;
            Height = 768;
        }

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;

        public ActFramework ActFramework { get; private set; }
        public ApplicationState ApplicationState { get; private set; }
        public Explorer Explorer { get; private set; }
        public object CurrentView { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public void RegisterCommand(string urn, CommandHandler handler, RegisterType registerType)
        {
            if (_commands.ContainsKey(urn))
            {
                throw new InvalidOperationException("Command already registered: " + urn);
            }
            _commands.Add(urn, handler);
        }

        public void RevokeCommand(string urn)
        {
            _commands.Remove(urn);
        }

        public bool IsCommandRegistered(string urn)
        {
            return _commands.ContainsKey(urn);
        }

        /// <summary>The host's side: runs the command of a URN as a click on its menu item.</summary>
        public bool RunCommand(string urn)
        {
            CommandHandler handler;
            if (!_commands.TryGetValue(urn, out handler))
            {
                return false;
            }
            CommandBarControl control = Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn];
            handler(control != null ? control.Text : urn);
            return true;
        }

        public void Logon()
        {
            if (AfterLogon != null) AfterLogon(this, EventArgs.Empty);
        }

        public void Logoff()
        {
            if (BeforeLogoff != null) BeforeLogoff(this, EventArgs.Empty);
        }
    }
}

namespace Act.UI.Core
{
    public class CommandBarControl
    {
        public enum ItemDisplayStyle
        {
            TextAndImage,
        }

        private readonly CommandBarControlCollection _subItems = new CommandBarControlCollection();

        public CommandBarControl(string text, string urn)
        {
            Text = text;
            Urn = urn;
        }

        public string Text { get; private set; }
        public string Urn { get; private set; }
        public ItemDisplayStyle DisplayStyle { get; set; }
        public CommandBarControlCollection SubItems { get { return _subItems; } }

        public void AddSubItem(CommandBarControl control) { _subItems.Add(control); }
        public void RemoveSubItem(CommandBarControl control) { _subItems.Remove(control); }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string text, string toolTip, string shortcut, string urn, Image menuImage, Image toolbarImage)
            : base(text, urn)
        {
            MenuImage = menuImage;
            ToolbarImage = toolbarImage;
        }

        public Image MenuImage { get; private set; }
        public Image ToolbarImage { get; private set; }
    }

    public class CommandBarControlCollection : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();

        /// <summary>The control with this URN at any depth, or null.</summary>
        public CommandBarControl this[string urn]
        {
            get
            {
                foreach (CommandBarControl control in _controls)
                {
                    CommandBarControl found = control.Urn == urn ? control : control.SubItems[urn];
                    if (found != null) return found;
                }
                return null;
            }
        }

        internal void Add(CommandBarControl control) { _controls.Add(control); }
        internal void Remove(CommandBarControl control) { _controls.Remove(control); }

        public IEnumerator<CommandBarControl> GetEnumerator() { return _controls.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IContactListView
    {
    }

    public interface IProvideSelectedContacts
    {
        ContactList GetSelectedContacts();
    }

    public class ContactListView : IContactListView, IProvideSelectedContacts
    {
        public ContactListView(IEnumerable<Contact> selected)
        {
            Selected = new ContactList(selected);
        }

        public ContactList Selected { get; private set; }
        public ContactList GetSelectedContacts() { return Selected; }
    }

    public class ContactDetailView
    {
    }
}

namespace Act.Framework
{
    public class ActFramework
    {
        public ActFramework()
        {
            Contacts = new Act.Framework.Contacts.ContactManager();
            Histories = new Act.Framework.Histories.HistoryManager();
        }

        public Act.Framework.Contacts.ContactManager Contacts { get; private set; }
        public Act.Framework.Histories.HistoryManager Histories { get; private set; }
    }
}

namespace Act.Framework.Contacts
{
    public class Contact
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string fieldName]
        {
            get { object value; return _values.TryGetValue(fieldName, out value) ? value : null; }
            set { _values[fieldName] = value; }
        }
    }

    public class ContactList : List<Contact>
    {
        public ContactList(IEnumerable<Contact> contacts) : base(contacts) { }
    }

    public class ContactFieldDescriptor
    {
        public ContactFieldDescriptor(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public object GetValue(Contact contact) { return contact[Name]; }
    }

    public class ContactManager
    {
        private readonly List<ContactFieldDescriptor> _fields = new List<ContactFieldDescriptor>();

        public void AddField(ContactFieldDescriptor field) { _fields.Add(field); }
        public ContactFieldDescriptor[] GetContactFieldDescriptors() { return _fields.ToArray(); }
    }
}

namespace Act.Framework.Histories
{
    public enum HistoryClearType
    {
        SetResults,
    }

    public enum SystemHistoryType
    {
        PlugIn,
    }

    public class HistoryType
    {
        public HistoryType(SystemHistoryType systemType) { SystemType = systemType; }
        public SystemHistoryType SystemType { get; private set; }
    }

    public class History
    {
        public Contact Contact { get; internal set; }
        public HistoryType Type { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public string Regarding { get; internal set; }
        public string Details { get; internal set; }
    }

    public class HistoryManager
    {
        public List<History> Created { get; } = new List<History>();

        public History CreateHistory(Contact contact, Guid clearType, HistoryType type, bool isPrivate, DateTime startTime, DateTime endTime, string regarding, string details)
        {
            History history = new History { Contact = contact, Type = type, StartTime = startTime, EndTime = endTime, Regarding = regarding, Details = details };
            Created.Add(history);
            return history;
        }
    }
}
