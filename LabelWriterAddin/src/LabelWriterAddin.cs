using System;
using System.Drawing;
using Act.UI;
using Act.UI.Core;
using Act.Framework.Contacts;
using DymoCOMActAddinLib;

public class LabelWriterAddin : IPlugin
{
    #region Constants

    /// <summary>
    /// URN for the menu item.
    /// </summary>
    private const string sDymoAddinMenuUrn = "act-ui://com.act/application/menu/tools/PrintLabel";
    /// <summary>
    /// Text for the menu item.
    /// </summary>
    private const string sDymoAddInMenuText = "Print DYMO Label";
    /// <summary>
    /// Tooltip for the menu item.
    /// </summary>
    private const string sDymoAddInTooltip = "Print a contact label";

    #endregion

    #region Fields

    private ActApplication _actApp;
    private LabelWriterAddinClass _labelWriterAddin;

    #endregion

    #region Constructors

    public LabelWriterAddin()
    {
        _labelWriterAddin = new LabelWriterAddinClass();
    }

    #endregion

    #region Methods

    private void AfterLogon(object Sender, EventArgs e)
    {
        // Runs at every logon, so the component is initialized again after each logoff and the
        // field list reflects the database that was just opened.
        _labelWriterAddin.Initialize("ACT", "DYMO ACT! Add-In");
        ContactFieldDescriptor[] contactFieldDescriptorList = _actApp.ActFramework.Contacts.GetContactFieldDescriptors();

        // Set the available contact fields
        foreach (ContactFieldDescriptor contactFieldDescriptor in contactFieldDescriptorList)
        {
            _labelWriterAddin.AddAvailableContactField(contactFieldDescriptor.Name, contactFieldDescriptor.DisplayName);
        }

        AddMenuItem(sDymoAddinMenuUrn, sDymoAddInMenuText, sDymoAddInTooltip, new CommandHandler(PrintLabelMenu_Clicked));
    }

    private void BeforeLogoff(object Sender, EventArgs e)
    {
        // The menu is removed and the label component uninitialized at every logoff, and
        // AfterLogon adds them back.
        RemoveMenuItem(sDymoAddinMenuUrn);
        _labelWriterAddin.Uninitialize();
    }

    /// <summary>
    /// Adds a contact record in the controller.
    /// </summary>
    private void AddContactRecord(Contact contact)
    {
        // A null contact, such as no current contact outside a list view, adds nothing, and the
        // dialog still opens.
        if (contact != null)
        {
            int iContactRecordIndex = _labelWriterAddin.AddContactRecord();

            // A negative index means the component did not take a record, so no field values are
            // sent for that contact.
            if (iContactRecordIndex >= 0)
            {
                ContactFieldDescriptor[] contactFieldDescriptorList = _actApp.ActFramework.Contacts.GetContactFieldDescriptors();

                // Set the contact field values
                foreach (ContactFieldDescriptor contactFieldDescriptor in contactFieldDescriptorList)
                {
                    // Every field descriptor is sent for each contact. A value that is not a
                    // string, such as a date or number, is sent as its text.
                    _labelWriterAddin.AddContactFieldValue(iContactRecordIndex, contactFieldDescriptor.Name, contactFieldDescriptor.GetValue(contact)?.ToString());
                }
            }
        }
    }

    #region Event Handlers

    private void PrintLabelMenu_Clicked(string Text)
    {
        // In a contact list view all selected contacts are labelled. In any other view only the
        // current contact is.
        if (_actApp.CurrentView is IContactListView)
        {
            IProvideSelectedContacts currentSelectedContacts = _actApp.CurrentView as IProvideSelectedContacts;

            if (currentSelectedContacts != null)
            {
                ContactList contactList = currentSelectedContacts.GetSelectedContacts();

                if (contactList != null)
                {
                    for (int iContactIndex = 0; iContactIndex < contactList.Count; iContactIndex++)
                    {
                        AddContactRecord(contactList[iContactIndex]);
                    }
                }
            }
        }
        else
        {
            AddContactRecord(_actApp.ApplicationState.CurrentContact);
        }

        bool isPrinted;
        string sLabelText;
        // History is written only when ShowModal returns true and also reports isPrinted. The
        // dialog is positioned using the application window's left, top, width and height.
        if (_labelWriterAddin.ShowModal(_actApp.Left, _actApp.Top, _actApp.Width, _actApp.Height, out isPrinted, out sLabelText))
        {
            if (isPrinted)
            {
                // Read once so every history entry from one print gets the same start and end
                // time.
                DateTime Todaysdate = System.DateTime.Now;

                // The selection is read again rather than reused from the records built before the
                // dialog. If the view or selection changes while the dialog is open, history goes
                // to the contacts selected now, not the ones that were printed.
                if (_actApp.CurrentView is IContactListView)
                {
                    IProvideSelectedContacts currentSelectedContacts = _actApp.CurrentView as IProvideSelectedContacts;

                    if (currentSelectedContacts != null)
                    {
                        ContactList contactList = currentSelectedContacts.GetSelectedContacts();

                        if (contactList != null)
                        {
                            for (int iContactIndex = 0; iContactIndex < contactList.Count; iContactIndex++)
                            {
                                _actApp.ActFramework.Histories.CreateHistory(contactList[iContactIndex],
                                                                            Act.Framework.Histories.HistoryClearType.SetResults.GetType().GUID,
                                                                            new Act.Framework.Histories.HistoryType(Act.Framework.Histories.SystemHistoryType.PlugIn),
                                                                            false,
                                                                            Todaysdate,
                                                                            Todaysdate,
                                                                            sDymoAddInMenuText,
                                                                            sLabelText);
                            }
                        }
                    }
                }
                else
                {
                    _actApp.ActFramework.Histories.CreateHistory(_actApp.ApplicationState.CurrentContact,
                                                                Act.Framework.Histories.HistoryClearType.SetResults.GetType().GUID,
                                                                new Act.Framework.Histories.HistoryType(Act.Framework.Histories.SystemHistoryType.PlugIn),
                                                                false,
                                                                Todaysdate,
                                                                Todaysdate,
                                                                sDymoAddInMenuText,
                                                                sLabelText);
                }
            }
        }

        // Runs whether the dialog was cancelled, closed without printing, or printed, so the
        // records from this click never carry into the next one. Every click re-adds the contacts
        // from scratch.
        _labelWriterAddin.ClearContactRecords();
    }

    #endregion

    #endregion

    #region IPlugin Members

    public void OnLoad(ActApplication APP)
    {
        _actApp = APP;

        // The menu cannot be built at load time because the contact fields and menus are read only
        // after logon.
        APP.AfterLogon += new EventHandler(AfterLogon); // Subscribe to AfterLogon
        APP.BeforeLogoff += new EventHandler(BeforeLogoff);
    }

    public void OnUnLoad()
    {
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Adds (initializes) a menu item to Connected Menus.
    /// </summary>
    /// <param name="urn">URN of the menu item to add</param>
    /// <param name="MenuText">Text of the menu item</param>
    /// <param name="MenuTooltip">Tooltip of the menu item</param>
    /// <param name="Handler">Function invoked by the Menu item</param>
    private void AddMenuItem(string urn, string MenuText, string MenuTooltip, CommandHandler Handler)
    {
        // Check if menu item with the specified URN already exists
        if (MenuItemExists(urn))
        {
            // Remove the menu item
            RemoveMenuItem(urn);
        }

        // The parent is found by stripping the last segment of the item's URN, so the item's URN
        // must sit directly under an existing control in "Connected Menus".
        CommandBarControl ParentControl = _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[GetParentControlURN(urn)];

        // Create new button
        Bitmap objMenuPngImage = new Bitmap(this.GetType(), "IxbeTix.lw32.bmp");
        Bitmap objToolbarPngImage = new Bitmap(this.GetType(), "IxbeTix.lw16.bmp");

        // With no argument, MakeTransparent uses the bitmap's default transparent colour for the
        // icon background.
        objMenuPngImage.MakeTransparent();
        objToolbarPngImage.MakeTransparent();

        CommandBarButton objButton = new CommandBarButton(MenuText, MenuTooltip, null, urn, objMenuPngImage, objToolbarPngImage);

        objButton.DisplayStyle = CommandBarControl.ItemDisplayStyle.TextAndImage;

        // Register button click command
        _actApp.RegisterCommand(urn, new CommandHandler(Handler.Invoke), RegisterType.OnMenu);

        ParentControl.AddSubItem(objButton);
    }

    /// <summary>
    /// Checks if a menu item with the specified URN exists.
    /// </summary>
    private bool MenuItemExists(string urn)
    {
        return _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null;
    }

    /// <summary>
    /// Gets the parent control's urn.
    /// </summary>
    private string GetParentControlURN(string urn)
    {
        return urn.Substring(0, urn.LastIndexOf(@"/"));
    }

    /// <summary>
    /// Removes a menu item from Connected Menus control collection.
    /// </summary>
    /// <param name="urn">URN of the menu item to remove</param>
    private void RemoveMenuItem(string urn)
    {
        // The command is revoked before the button is taken off its parent, so the URN is freed
        // for AddMenuItem to register again at the next logon.
        _actApp.RevokeCommand(urn);
        CommandBarControl thisMenu = _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn];
        _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[GetParentControlURN(urn)].RemoveSubItem(thisMenu);
    }

    #endregion
}
