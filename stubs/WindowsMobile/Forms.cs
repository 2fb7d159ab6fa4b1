// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile.Forms.ChooseContactDialog, the
// phone's contact picker. It shows a small form listing every number of every contact in the
// PocketOutlook store, one row per contact and number, and then the SIM phonebook's entries (field
// SimMobileTelephoneNumber, no contact). The form is named "ChooseContactDialog"
// (in Application.OpenForms), its list "contactList", its buttons "okButton" and "cancelButton".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using SoldeRia.SecurityShield;

namespace Microsoft.WindowsMobile.Forms
{
    public class ChooseContactDialog
    {
        private static readonly ContactProperty[] numberFields =
        {
            ContactProperty.MobileTelephoneNumber,
            ContactProperty.HomeTelephoneNumber,
            ContactProperty.Home2TelephoneNumber,
            ContactProperty.BusinessTelephoneNumber,
            ContactProperty.Business2TelephoneNumber,
            ContactProperty.CompanyTelephoneNumber,
            ContactProperty.CarTelephoneNumber,
            ContactProperty.PagerNumber,
            ContactProperty.RadioTelephoneNumber
        };

        private string title = string.Empty;
        private Contact selectedContact;
        private ContactProperty selectedProperty;
        private string selectedPropertyValue = string.Empty;

        public string Title
        {
            get { return title; }
            set { title = value ?? string.Empty; }
        }

        public Contact SelectedContact
        {
            get { return selectedContact; }
        }

        public string SelectedContactName
        {
            get { return selectedContact == null ? string.Empty : selectedContact.FileAs; }
        }

        /// <summary>
        /// The field the chosen number is in.
        /// </summary>
        public ContactProperty SelectedProperty
        {
            get { return selectedProperty; }
        }

        public string SelectedPropertyValue
        {
            get { return selectedPropertyValue; }
        }

        /// <summary>
        /// OK (enabled once a row is selected) gives DialogResult.OK and sets the Selected...
        /// properties; anything else gives DialogResult.Cancel.
        /// </summary>
        public DialogResult ShowDialog()
        {
            using (Form form = new Form())
            {
                form.Name = "ChooseContactDialog";
                form.Text = title;
                form.ClientSize = new Size(240, 268);

                ListView list = new ListView();
                list.Name = "contactList";
                list.View = View.Details;
                list.FullRowSelect = true;
                list.MultiSelect = false;
                list.HideSelection = false;
                list.Dock = DockStyle.Fill;
                list.Columns.Add("Name", 90);
                list.Columns.Add("Number", 90);
                list.Columns.Add("Field", 56);

                OutlookSession os = new OutlookSession();
                foreach (Contact c in os.Contacts.Items)
                {
                    foreach (ContactProperty field in numberFields)
                    {
                        string number = (string)typeof(Contact).GetProperty(field.ToString()).GetValue(c, null);
                        if (number.Length == 0)
                            continue;
                        ListViewItem item = new ListViewItem(new string[] { c.FileAs, number, field.ToString() });
                        item.Tag = new KeyValuePair<Contact, ContactProperty>(c, field);
                        list.Items.Add(item);
                    }
                }
                os.Dispose();

                int hSim = 0;
                uint numEntries = 0, usedEntries = 0;
                SimWrap.SimInitialize(0, 0, 0, ref hSim);
                SimWrap.SimGetPhonebookStatus(hSim, 0, ref numEntries, ref usedEntries);
                for (uint i = 1; i <= usedEntries; i++)
                {
                    SimWrap.SimPhoneBookEntry entry = default(SimWrap.SimPhoneBookEntry);
                    if (SimWrap.SimReadPhonebookEntry(hSim, 0, i, ref entry) != 0)
                        continue;
                    ListViewItem item = new ListViewItem(new string[] { entry.lpszText, entry.lpszAddress, "SIM" });
                    item.Tag = new KeyValuePair<Contact, ContactProperty>(null, ContactProperty.SimMobileTelephoneNumber);
                    list.Items.Add(item);
                }
                SimWrap.SimDeinitialize(hSim);

                Button ok = new Button();
                ok.Name = "okButton";
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Enabled = false;
                ok.Dock = DockStyle.Left;
                Button cancel = new Button();
                cancel.Name = "cancelButton";
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.Dock = DockStyle.Right;
                Panel buttons = new Panel();
                buttons.Height = 28;
                buttons.Dock = DockStyle.Bottom;
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);

                ListViewItem current = null;
                list.SelectedIndexChanged += delegate
                {
                    current = list.SelectedItems.Count > 0 ? list.SelectedItems[0] : null;
                    ok.Enabled = current != null;
                };
                form.Controls.Add(list);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                DialogResult result = form.ShowDialog();
                if (result != DialogResult.OK || current == null)
                    return DialogResult.Cancel;

                KeyValuePair<Contact, ContactProperty> chosen = (KeyValuePair<Contact, ContactProperty>)current.Tag;
                selectedContact = chosen.Key;
                selectedProperty = chosen.Value;
                selectedPropertyValue = current.SubItems[1].Text;
                return DialogResult.OK;
            }
        }
    }
}
