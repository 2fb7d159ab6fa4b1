/*
 * Backs up and restores the device's contacts and appointments through a server. Backup turns each
 * Outlook appointment and contact, plus each readable SIM phonebook slot, into one vCalendar/vCard
 * text. It Base64-encodes that text and passes the bytes to the profile's SendBackupData. Restore
 * fills the URL template from GetTokenUrl with the token and device identifiers, saves the
 * response body to a new file in the app directory, adds the calendars and cards parsed from it to
 * the Outlook session, then deletes the file. Both report row progress through ProgressChanged and
 * a final localized summary through CompletedWork, and every progress event carries the error text
 * gathered so far in m_err.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using SoldeRia.SecurityShield;

namespace SoldeRia.BR
{
    /// <summary>
    /// Each instance fixes its token URL template at construction. Subscribe to the events before
    /// calling Restore or Backup, because each raise checks for a null handler and is skipped
    /// silently when there is none.
    /// </summary>
    public class DeviceUtility
    {
        /// <summary>
        /// Carries one status update for a list row. Item names the row and Status is the text to
        /// show. Error is the accumulated error text, which the status form shows when Success is
        /// false.
        /// </summary>
        public class ProgressChangedEventArgs : System.EventArgs
        {
            private readonly bool m_success;
            private readonly string m_item;

            private string m_err;
            private string m_status;

            public ProgressChangedEventArgs(bool success, string item, string err, string status)
            {
                m_success = success;
                m_item = item;

                m_err = err;
                m_status = status;
            }

            public bool Success { get { return m_success; } }
            public string Error { get { return m_err; } }
            public string Item { get { return m_item; } }
            public string Status { get { return m_status; } }
        }

        /// <summary>
        /// Carries the final summary text of a backup or restore. Result can be both read and
        /// written.
        /// </summary>
        public class CompleteEventArgs : System.EventArgs
        {
            private string m_result;

            public CompleteEventArgs(string result)
            {
                m_result = result;
            }

            public string Result { get { return m_result; } set { m_result = value; } }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<CompleteEventArgs> CompletedWork;

        private const string VCAL_FILE =
            "BEGIN:VCALENDAR\nVERSION:1.0\nBEGIN:VEVENT\nCATEGORIES:{0}" +
            "\nSTATUS:{1}\nDTSTART:{2}\nDTEND:{3}\nSUMMARY:{4}\nDESCRIPTION:{5}\nEND:VEVENT" +
            "\nEND:VCALENDAR";

        /// <summary>
        /// Storage selector passed to the status call and to every read in GetAllVCards, so the
        /// read loop walks the same store whose size it asked for.
        /// </summary>
        private const uint SIM_PHONEBOOK_STORAGE = 16;

        /// <summary>
        /// Assigned by Backup just before sending and not read anywhere else in this class.
        /// </summary>
        private ProfileManager profman;

        /// <summary>
        /// Accumulates per-item failure messages, each followed by CRLF, from GetAllVCards and
        /// GetAllVCalendars. Nothing here clears it, so messages build up over the instance's
        /// lifetime.
        /// </summary>
        private string m_err;

        /// <summary>
        /// Format template with seven placeholders, filled by DownloadBackupFromServer.
        /// </summary>
        private string tokenURL = string.Empty;

        public DeviceUtility()
        {
            // Resolved once here, so a later change to the profile's SOAP URL is not seen by this
            // instance.
            tokenURL = GetTokenUrl();
        }

        public static string GetTokenUrl()
        {
            try
            {
                ProfileManager profman = ProfileManager.GetProfile();

                string url = profman.SOAPURL;

                // Fallback host, used when the SOAP URL does not begin with a scheme and an
                // authority.
                string newUrl = "http://console.backup-host.example";

                Match match = Regex.Match(url, @"^[a-z][a-z0-9+\-.]*://([a-z0-9\-._~%!$&'()*+,;=]+@)?([a-z0-9\-._~%]+|\[[a-z0-9\-._~%!$&'()*+,;=:]+\])",
                                            RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    // Group 0 is the whole match, with no port, path or trailing slash, so the
                    // appended path supplies the first '/'.
                    newUrl = match.Groups[0].Value;
                }

                return newUrl + "/service/restore_handset.backup?tkn={0}&imei={1}&imsi={2}&did={3}&esn={4}&msisd={5}&registrationId={6}";
            }
            catch (Exception)
            {
                // Same fallback template, used when reading the profile or matching throws, for
                // example when the SOAP URL is null.
                return "http://console.backup-host.example/service/restore_handset.backup?tkn={0}&imei={1}&imsi={2}&did={3}&esn={4}&msisd={5}&registrationId={6}";
            }
        }

        #region Restore

        /// <summary>
        /// Runs the download, then the restore, then always tries to delete the downloaded file. A
        /// failed download is logged and leaves filename empty, and that empty name is still passed
        /// to RestoreDataFromFile and File.Delete, whose exceptions are swallowed. Returns true
        /// only when the file was read and every item was added without an exception.
        /// </summary>
        public bool Restore(string token)
        {
            bool success = false;
            string filename = string.Empty;

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(true, "Contacts", m_err, "Downloading..."));
                ProgressChanged(this, new ProgressChangedEventArgs(true, "Calendars", m_err, "Downloading..."));
            }

            try
            {
                filename = DownloadBackupFromServer(token);
            }
            catch (Exception ex) { FileManagement.Log("Restore", ex.Message); }

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(true, "Contacts", m_err, "Restoring..."));
                ProgressChanged(this, new ProgressChangedEventArgs(true, "Calendars", m_err, "Restoring..."));
            }

            try
            {
                success = RestoreDataFromFile(filename);
            }
            catch (Exception)
            {
            }

            try
            {
                // Runs whether or not the restore succeeded, so the downloaded copy is not left in
                // the app directory. Failures to delete are ignored.
                File.Delete(filename);
            }
            catch (Exception) { }

            return success;
        }

        /// <summary>
        /// Picks an unused file name in the app directory, requests the restore URL for the token
        /// and writes the whole response body to that file as text. Returns the chosen path even
        /// when the body was empty and nothing was written. Exceptions reach Restore.
        /// </summary>
        private string DownloadBackupFromServer(string token)
        {
            string resultFile = string.Empty;

            string appPath = Utility.GetAppDir();
            string filename = "backup";
            string ext = "dat";

            string fullPath = Path.Combine(appPath, string.Format("{0}.{1}", filename, ext));

            int suffix = 0;

            // Tries names until one is free: backup.dat, then backup0.dat, backup1.dat and so on.
            // Example: with backup.dat and backup0.dat present, suffix ends at 2 and the path is
            // backup1.dat.
            while (File.Exists(fullPath))
            {
                fullPath = Path.Combine(appPath, string.Format("{0}{2}.{1}", filename, ext, suffix.ToString()));
                ++suffix;

            }

            resultFile = fullPath;


            try
            {
                string imei = null;
                string imsi = "";
                string msisd = Utility.GetMSISDN();
                string uniqueId = Utility.GetUniqueID();

                string regId = ProfileManager.GetRegistrationId();
                
                // Fills imei and imsi in place. imei starts as null and imsi as empty before this
                // call.
                Utility.GetIMEIIMSI(ref imei, ref imsi);
                
                // Fills the template in placeholder order. The ESN slot {4} is always an empty
                // string.
                string tmpUrl = string.Format(tokenURL, token, imei, imsi, uniqueId, "", msisd, regId);

                System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(tmpUrl);

                using (System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse())
                using (System.IO.Stream recvStream = httpResponse.GetResponseStream())
                using (System.IO.StreamReader reader = new StreamReader(recvStream))
                {
                    // An empty body skips the write, so the returned path names a file that was
                    // not created.
                    if (!reader.EndOfStream)
                    {
                        string recvBuff = reader.ReadToEnd();

                        FileManagement.SaveFile(resultFile, recvBuff, FileMode.Create);

                    }
                }
            }
            catch (Exception ex) { throw ex; }

            return resultFile;
        }

        /// <summary>
        /// Reads the downloaded file, decodes it as UTF-8 text, adds every appointment and then
        /// every contact parsed from it to the Outlook session, and raises a 'restored' progress
        /// event after each part. Once ReadFile has returned, CompletedWork is raised exactly once.
        /// On success it carries the counts formatted into the localized summary, and otherwise the
        /// localized failure text.
        /// </summary>
        private bool RestoreDataFromFile(string filename)
        {
            bool success = false;

            Xlation xlate = Xlation.Instance;

            string contact = xlate.Get("XLcontacts");
            string calendar = xlate.Get("XLcalendars");
            string done = xlate.Get("XLrestored");

            string description = xlate.Get("XLcontactsandapp");

            byte[] edata = null;

            success = FileManagement.ReadFile(filename, ref edata);

            Microsoft.WindowsMobile.PocketOutlook.OutlookSession os = new Microsoft.WindowsMobile.PocketOutlook.OutlookSession();
            int contacts = 0;
            int appointments = 0;

            if (success)
            {

                try
                {
                    // Any exception from here to the end of the try, from parsing or from adding
                    // items, makes the result a failure.
                    string decrypted = Encoding.UTF8.GetString(edata, 0, edata.Length);

                    //restore calendar
                    List<string> allVCals = vCardManager.GetAllVCalendars(decrypted);
                    List<Microsoft.WindowsMobile.PocketOutlook.Appointment> appts = vCardManager.GetAllAppointments(allVCals);
                    appointments = vCardManager.AddAppointments(os, appts);

                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(true, calendar, m_err, done));
                    }

                    //restore contacts
                    List<string> allVCards = vCardManager.GetAllVCards(decrypted);
                    List<Microsoft.WindowsMobile.PocketOutlook.Contact> contt = vCardManager.GetAllContacts(allVCards);

                    contacts = vCardManager.AddContacts(os, contt);

                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(true, contact, m_err, done));
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
                finally
                {
                    // Runs after both success and a caught failure. If contacts fail after
                    // appointments were added, the user sees the failure text, not partial counts.
                    string result = string.Empty;

                    if (success)
                    {
                        // Placeholder {0} takes the contact count, {1} the appointment count, {2}
                        // an empty string and {3} the localized 'restored' word. Example: 12
                        // contacts and 3 appointments fill {0}=12 and {1}=3.
                        result = string.Format(description, contacts, appointments, string.Empty, done);
                    }
                    else
                        result = xlate.Get("XLrestorefailedp");

                    OnCompleted(new CompleteEventArgs(result));
                }
            }
            else
                OnCompleted(new CompleteEventArgs(xlate.Get("XLrestorefailedp")));

            return success;
        }

        /// <summary>
        /// Raises CompletedWork synchronously on the calling thread, which is the worker thread
        /// when Status starts the work. Does nothing if no handler is attached.
        /// </summary>
        private void OnCompleted(CompleteEventArgs e)
        {
            if (CompletedWork != null)
            {
                CompletedWork(this, e);
            }
        }

        #endregion

        #region Backup

        /// <summary>
        /// Collects appointments first and then contacts into one text buffer and sends it only
        /// when at least one item was collected. With nothing to back up, no request is made and
        /// the run counts as success. Returns the send result, or true when nothing was sent.
        /// </summary>
        public bool Backup()
        {
            Xlation xlate = Xlation.Instance;

            string contact = xlate.Get("XLcontacts");
            string calendar = xlate.Get("XLcalendars");

            string preparing = xlate.Get("XLpreparingdata");
            string sending = xlate.Get("XLsending");
            string sent = xlate.Get("XLbackupsent");
            string error = xlate.Get("XLbackuperror");
            string description = xlate.Get("XLcontactsandapp");

            bool success = false;

            StringBuilder stringBuilder = new StringBuilder();
            Microsoft.WindowsMobile.PocketOutlook.OutlookSession os = new Microsoft.WindowsMobile.PocketOutlook.OutlookSession();

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(true, calendar, m_err, preparing));
            }

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(true, contact, m_err, preparing));
            }

            // The buffer then holds all appointment text followed by all card text. GetAllVCards
            // appends both the Outlook contacts and the SIM entries.
            int appCount = GetAllVCalendars(os, ref stringBuilder);
            
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(true, calendar, m_err, sending));
            }

            int contactCount = GetAllVCards(os, ref stringBuilder);
            
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(true, contact, m_err, sending));
            }

            //encode data
            byte[] data = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(stringBuilder.ToString())));

            profman = ProfileManager.GetProfile();
            
            // contactCount includes the SIM entries, so a device whose only contacts are on the
            // SIM still sends.
            if (contactCount > 0 || appCount > 0) // there is backup data
            {
                success = profman.SendBackupData(data);
            }
            else
            {
                success = true;
            }

            if (success)
            {
                if (ProgressChanged != null)
                {
                    if (contactCount == 0)
                        ProgressChanged(this, new ProgressChangedEventArgs(true, "Contacts", m_err, "Nothing to Backup"));
                    else
                        ProgressChanged(this, new ProgressChangedEventArgs(true, contact, m_err, sent));

                    if (appCount == 0)
                        ProgressChanged(this, new ProgressChangedEventArgs(true, "Calendars", m_err, "Nothing to Backup"));
                    else
                        ProgressChanged(this, new ProgressChangedEventArgs(true, calendar, m_err, sent));
                }
            }
            else
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new ProgressChangedEventArgs(true, contact, m_err, error));
                    ProgressChanged(this, new ProgressChangedEventArgs(true, calendar, m_err, error));
                }
            }


            // The result text is built only when a completion handler is attached, and OnCompleted
            // checks for the handler again.
            if (CompletedWork != null)
            {
                string result = string.Empty;

                // The braces are left out here. The first else belongs to the test on both counts
                // and the second to 'if (success)', so any failure gets XLbackupfailedpl.
                if (success)
                    if (contactCount == 0 && appCount == 0)
                        result = "There are no Contacts and no Calendars to be backed up.";
                    else
                        result = string.Format(description, contactCount, appCount, string.Empty, xlate.Get("XLbackedup"));
                else
                    result = xlate.Get("XLbackupfailedpl");

                OnCompleted(new CompleteEventArgs(result));
            }

            return success;
        }

        /// <summary>
        /// Appends one vCard per Outlook contact, each followed by a newline. It then appends a
        /// minimal vCard 2.1 for each readable SIM slot, with the entry text as N and the address
        /// as TEL;VOICE. Returns the combined count. A contact that fails to convert is logged,
        /// added to m_err and skipped, and the loop goes on.
        /// </summary>
        private int GetAllVCards(Microsoft.WindowsMobile.PocketOutlook.OutlookSession os, ref StringBuilder data)
        {
            int contacts = 0;

            foreach (Microsoft.WindowsMobile.PocketOutlook.Contact cont in os.Contacts.Items)
            {
                try
                {
                    data.Append(vCardManager.ContactToVCard(cont));
                    data.Append("\n");
                    contacts++;
                }
                catch (Exception ex)
                {
                    FileManagement.Log("GetAllVCards", ex.Message);
                    m_err += ex.Message + "\r\n";
                }
            }

            // (read SIM 1 Phonebook Entries)
            int hFph = 0;
            uint numEntries = 0, usedEntries = 0, i;

            SecurityShield.SimWrap.SimInitialize(0, 0, 0, ref hFph);
            SecurityShield.SimWrap.SimGetPhonebookStatus(hFph, SIM_PHONEBOOK_STORAGE, ref numEntries, ref usedEntries);

            // SimDeinitialize is called only inside this branch, after the whole slot loop.
            if (numEntries >= 1)
            {
                // Slots are numbered from 1 to numEntries inclusive, and every slot is probed
                // whether used or not. Example: a 250-slot phonebook takes 250 read calls.
                for (i = 1; i <= numEntries; ++i)
                {
                    try
                    {
                        SecurityShield.SimWrap.SimPhoneBookEntry pbe = default(SecurityShield.SimWrap.SimPhoneBookEntry);
                        // A nonzero return marks the slot as empty or unreadable. It is skipped
                        // without being counted.
                        if (SecurityShield.SimWrap.SimReadPhonebookEntry(hFph, SIM_PHONEBOOK_STORAGE, i, ref pbe) != 0)
                            continue; // an empty slot

                        data.Append("BEGIN:VCARD\n");
                        data.Append("VERSION:2.1\n");
                        data.Append(string.Format("N:{0}\n", pbe.lpszText));
                        data.Append(string.Format("TEL;VOICE:{0}\n", pbe.lpszAddress)); 
                        data.Append("END:VCARD\n");

                        contacts++;
                    }
                    catch (Exception) { }
                }

                SecurityShield.SimWrap.SimDeinitialize(hFph);
            }

            return contacts;
        }

        /// <summary>
        /// Appends each appointment's vCalendar text with no separator of its own and counts each
        /// one appended. Unlike GetAllVCards, one failing appointment ends the loop: its message
        /// goes to m_err and the count so far is returned.
        /// </summary>
        private int GetAllVCalendars(Microsoft.WindowsMobile.PocketOutlook.OutlookSession os, ref StringBuilder data)
        {
            int calendars = 0;
            
            try
            {
                foreach (Microsoft.WindowsMobile.PocketOutlook.Appointment app in os.Appointments.Items)
                {
                    string vEvent = vCardManager.AppointmentToVCalendar(app);
                    data.Append(vEvent);
                    calendars++;
                }
            }
            catch (Exception e)
            {
                m_err += e.Message + "\r\n";
            }

            return calendars;
        }



        #endregion

    }
}
