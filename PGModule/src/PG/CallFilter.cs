/*
 * Watches the phone's incoming-call state, hangs up on numbers found in an in-memory block list,
 * and logs each rejected call to a file. A single shared instance holds the list, which AddItem
 * fills with cleaned numbers and their descriptions. OnFilterStart and OnFilterStop attach and
 * detach the state-change handler. A missed call from a number that is neither blocked for
 * messages nor already declined starts a prompt thread that asks whether to add it. A Yes answer
 * goes to the SendCallFeedback subscribers, and a No is remembered so the same number is not asked
 * about again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using ExtensionAPI;
using Shared;
using SoldeRia;
using SoldeRia.CustomControls;
using SoldeRia.SecurityShield;

namespace SoldeRia.PG
{
    public class CallFilter
    {
        /// <summary>
        /// Holds the subscribers to SendCallFeedback; it is null until the first add and returns to
        /// null when the last handler is removed.
        /// </summary>
        private ExtensionAPI.CallFeedBack callFeedback;
        private static readonly CallFilter m_instance = new CallFilter();

        public event ExtensionAPI.CallFeedBack SendCallFeedback
        {
            // Synchronized locks on this instance, so concurrent adds and removes cannot lose a
            // subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                callFeedback = (ExtensionAPI.CallFeedBack)Delegate.Combine(callFeedback, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                callFeedback = (ExtensionAPI.CallFeedBack)Delegate.Remove(callFeedback, value);
            }
        }

        private string logFile = "logs\\antispam.log";
        /// <summary>
        /// Block list keyed by cleaned number, with the description as value; AddItem creates it
        /// lazily, and IsBlacklisted and the hang-up path read it.
        /// </summary>
        private Hashtable m_items;
        /// <summary>
        /// Numbers the user declined to add, keyed by their last ten digits; the first No answer
        /// creates it.
        /// </summary>
        private Hashtable ignoredNumbers;
        private bool eventRegistered;
        private string lastNum;
        private string lastName;
        private SystemState incomingCallState;
        private ChangeEventHandler ceh;
        private Xlation xl = Xlation.Instance;

        public static CallFilter GetInstance()
        {
            return m_instance;
        }

        private CallFilter()
        {
        }

        public void OnFilterStart()
        {
            // Each object is created once and reused, and eventRegistered prevents attaching the
            // handler twice, so repeated calls have no further effect.
            if (incomingCallState == null)
                incomingCallState = new SystemState(SystemProperty.PhoneIncomingCall, false);
            if (ceh == null)
                ceh = new ChangeEventHandler(ChangeOccurred);
            if (!eventRegistered)
            {
                incomingCallState.Changed += ceh;
                eventRegistered = true;
            }
        }

        /// <summary>
        /// Keeps incomingCallState and ceh so a later OnFilterStart can attach the same handler again.
        /// </summary>
        public void OnFilterStop()
        {
            if (incomingCallState != null && eventRegistered)
            {
                incomingCallState.Changed -= ceh;
                eventRegistered = false;
            }
        }

        public bool AddItem(NumberItem ni)
        {
            bool retVal = false;
            string num = ni.CleanNumber();
            if (m_items == null)
                m_items = new Hashtable();
            // Empty cleaned numbers and duplicates are rejected and return false, so the first
            // description stored for a number is kept.
            if (num.Length > 0 && !m_items.ContainsKey(num))
            {
                m_items.Add(num, ni.Description);
                retVal = true;
            }
            return retVal;
        }

        public void ClearList()
        {
            if (m_items != null)
                m_items.Clear();
        }

        private static string LastTenDigits(string number)
        {
            // For example, "15551234567" gives "5551234567"; numbers of ten characters or fewer
            // are returned unchanged.
            return number.Length > 10 ? number.Substring(number.Length - 10, 10) : number;
        }

        private void ChangeOccurred(object sender, ChangeEventArgs args)
        {
            SystemState ss = (SystemState)sender;
            bool blocked = false;
            bool promptForUnknownCallers = PGModule.GetIgnoreCallRegVal();
            string checkString;
            MessageFilter mf;
            Thread t;

            switch (ss.Property)
            {
                case SystemProperty.PhoneIncomingCall:
                    // The same handler sees both the start of a call, when PhoneIncomingCall is
                    // true, and its end, which can lead to the missed-call branch.
                    if (SystemState.PhoneIncomingCall)
                    {
                        checkString = SystemState.PhoneIncomingCallerNumber;
                        // checkString comes back cleaned, and on a suffix match it is replaced by
                        // the stored key, so the lookup below finds that entry's description.
                        if (IsBlacklisted(ref checkString))
                        {
                            try
                            {
                                blocked = true;
                                Keyboard.Hangup();
                                Thread.Sleep(0);

                                // The list's description takes precedence over the caller name the
                                // phone reports; an empty string is used when neither is
                                // available, and WriteLog turns it into Unknown.
                                if (m_items == null)
                                    lastName = SystemState.PhoneLastIncomingCallerName ?? string.Empty;
                                else if (m_items.ContainsKey(checkString))
                                    lastName = m_items[checkString].ToString();
                                else
                                    lastName = SystemState.PhoneLastIncomingCallerName ?? string.Empty;
                                WriteLog(checkString);
                            }
                            catch (NullReferenceException)
                            {

                            }
                        }
                    }
                    else if (!SystemState.PhoneCallTalking && SystemState.PhoneMissedCall && !blocked)
                    {
                        // ADDMISSED CALL
                        if (promptForUnknownCallers)
                        {
                            // Only calls that ended unanswered and were flagged as missed reach
                            // here, and only when PGModule.GetIgnoreCallRegVal returned true.
                            lastNum = SystemState.PhoneLastIncomingCallerNumber.ToString();
                            lastName = SystemState.PhoneLastIncomingCallerName ?? string.Empty;
                            lastNum = NumberItem.CleanNumber(lastNum);

                            mf = MessageFilter.GetInstance();
                            // Numbers that MessageFilter already blocks for messages are not
                            // offered.
                            if (!mf.IsBlockSMS(lastNum))
                            {
                                bool asked = false;
                                // Compared on the last ten digits because ThreadCheckMissCall
                                // stores declined numbers in that form.
                                if (ignoredNumbers != null)
                                    asked = ignoredNumbers.ContainsKey(LastTenDigits(lastNum));
                                if (!asked)
                                {
                                    // MessageBox.Show blocks until answered, so the prompt runs on
                                    // its own thread instead of inside the state-change callback.
                                    // The thread gets this call's number and name, which a later
                                    // call overwrites while the prompt is shown.
                                    t = new Thread(new ParameterizedThreadStart(ThreadCheckMissCall));
                                    t.Start(new string[] { lastNum, lastName });
                                }
                            }
                        }
                    }
                    break;
            }
        }

        private bool IsBlacklisted(ref string src)
        {
            // src is normalized in place, so the caller keeps the cleaned form even when no match
            // is found.
            src = NumberItem.CleanNumber(src);
            if (m_items == null || m_items.Count < 1)
                return false;
            if (m_items.ContainsKey(src))
                return true;

            // Numbers of different lengths match on their tail: stored 5551234567 matches incoming
            // 15551234567, and stored 15551234567 matches incoming 5551234567; equal lengths need
            // the exact match tried above.
            int clean = src.Length;
            foreach (string s in m_items.Keys)
            {
                if (s.Length > clean)
                {
                    if (s.EndsWith(src))
                    {
                        // Set checkString to matched number for logging.
                        src = s;
                        return true;                      
                    }
                }
                else if (s.Length < clean)
                {
                    if (src.EndsWith(s))
                        return true;
                }
            }
            return false;
        }

        private void SendCallMessage(FeedbackArgs message)
        {
            try
            {
                ExtensionAPI.CallFeedBack fb;
                // Delegates are invoked one at a time; the first exception shows a message box,
                // and the remaining subscribers are not called.
                foreach (Delegate del in callFeedback.GetInvocationList())
                {
                    fb = (ExtensionAPI.CallFeedBack)del;
                    fb.Invoke(this, message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Message);
            }
        }

        private void FeedbackSent(IAsyncResult result)
        {
            // Get the result; unpack the delegate.
            Feedback feedback = (Feedback)result.AsyncState;
            // EndInvoke completes the asynchronous call started on the Feedback delegate passed as
            // the async state, and rethrows any exception that call raised.
            feedback.EndInvoke(result);
        }

        private void ThreadCheckMissCall(object call)
        {
            string lastNum = ((string[])call)[0];
            string lastName = ((string[])call)[1];
            try
            {
                // An empty name is replaced by the translated rejected-caller text, and the catch
                // gives a null name the same text.
                if (lastName.Length < 1)
                    lastName = xl.Get("XLrejectedcaller");
            }
            catch (Exception)
            {
                lastName = xl.Get("XLrejectedcaller");
            }

            try
            {
                // International numbers that start with + and have at least 13 characters are cut
                // to their last ten characters before cleaning; for example, +441234567890 becomes
                // 1234567890.
                if (lastNum.StartsWith("+") && lastNum.Length >= 13)
                    lastNum = lastNum.Substring(lastNum.Length - 10, 10);

                lastNum = NumberItem.CleanNumber(lastNum);
            }
            catch (NullReferenceException)
            {
                lastNum = string.Empty;
            }

            if (lastNum.Length == 0)
            {
                return; // Done
            }

            // Numbers added to the list while the prompt was pending, or matching an entry by
            // suffix, are skipped without asking.
            if (!IsBlacklisted(ref lastNum))
            {
                string text = xl.Get("XLdoyouwanttoadd2");
                string caption = xl.Get("XLconfirmationdi");

                // The translated text receives the number as its first format argument, and the
                // call blocks this thread until the user answers.
                DialogResult result = MessageBox.Show(string.Format(text, lastNum),
                                                      caption,
                                                      MessageBoxButtons.YesNo,
                                                      MessageBoxIcon.Question,
                                                      MessageBoxDefaultButton.Button1);

                // Both the subscribers and ignoredNumbers receive the ten-digit tail, which is the
                // same key ChangeOccurred checks.
                lastNum = LastTenDigits(lastNum);
                if (result == DialogResult.Yes)
                {
                    if (callFeedback != null)
                        SendCallMessage(new FeedbackArgs(lastNum, lastName));
                }
                else
                {
                    // A declined number is recorded once, and later missed calls from it produce
                    // no prompt.
                    if (ignoredNumbers == null)
                    {
                        ignoredNumbers = new Hashtable();
                        ignoredNumbers.Add(lastNum, lastName);
                    }
                    else if (!ignoredNumbers.ContainsKey(lastNum))
                    {
                        ignoredNumbers.Add(lastNum, lastName);
                    }
                }
            }
            lastName = string.Empty;
            lastNum = string.Empty;
        }

        private void WriteLog(string number)
        {
            // Each log line holds the local time to the minute, the number and the name, separated
            // by tabs and appended to logs\antispam.log.
            if (lastName.Length < 1)
                lastName = "Unknown";

            string logString = DateTime.Now.ToString("yyyy-MM-dd HH:mm") +
                               "\t" + number + "\t" + lastName + "\r\n";
            FileManagement.SaveFile(logFile, logString, System.IO.FileMode.Append);
        }
    }
}
