using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsMobile;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using SoldeRia.CustomControls;

namespace SoldeRia.PG
{
	//Message filter (aka short message blocker)
	public class MessageFilter
	{
		// Static variable
		private static readonly MessageFilter m_instance = new MessageFilter();
		/// <summary>
		/// The log path is relative and is appended to on every intercepted message; the log viewer
		/// opens it under the name "antispam.log".
		/// </summary>
		private const string logFile = "logs\\antispam.log";

		private MessageInterceptorEventHandler mieh;

		//Static method that returns the single instance of the component
		public static MessageFilter GetInstance()
		{
			return m_instance;
		}
		// A table for holding the interceptors
		Hashtable h_interceptors = new Hashtable();
		// A table for holding the contact names
		Hashtable contact = new Hashtable();
		/// <summary>
		/// Guards the interceptor table while handlers are attached or detached; AddItem and
		/// ClearList do not take it.
		/// </summary>
		private Mutex m_mainMutex = new Mutex(false);

		private MessageFilter(){}

		//Called in ModuleLoader.StartFilter.  Adds event handler to interceptors
		public void OnFilterStart()
		{
			m_mainMutex.WaitOne();
			try
			{
				// With no interceptors there is nothing to attach, so starting an empty filter
				// does nothing.
				if(h_interceptors.Count > 0)
				{
					if(this.mieh == null)
					{
						this.mieh = new MessageInterceptorEventHandler(this.Interceptor_MessageReceived);
					}
					foreach ( MessageInterceptor mi in this.h_interceptors.Values )
					{
						try{
							// Detaching first keeps a repeated start from attaching the same
							// handler twice, which would log each message twice.
							mi.MessageReceived -= this.mieh;
						}
						catch{}
						mi.MessageReceived += this.mieh;
					}
				}
			}
			catch (Exception) {}
			// This is released outside any finally, so an exception escaping the loop would leave
			// the mutex held and the next start or stop waiting on it.
			m_mainMutex.ReleaseMutex();
		}

		//Called in ModuleLoader.StopFilter.  Removes event handler from interceptors
		public void OnFilterStop()
		{
			m_mainMutex.WaitOne();
			foreach ( MessageInterceptor mi in this.h_interceptors.Values )
			{
				try
				{
					// Dispose follows detaching, so after a stop these interceptors cannot be
					// restarted; the table must be rebuilt through AddItem before OnFilterStart is
					// called again.
					mi.MessageReceived -= this.mieh;
					mi.Dispose();
				}
				catch (ApplicationLauncherEnableException ex)
				{
					FileManagement.Log( "OnFilterStop", ex.Message );
				}
				catch{}
			}
			m_mainMutex.ReleaseMutex();
		}

		/// <summary>
		/// The cleaned number is the table key, so a number that cleans to one already present is
		/// ignored, and its description is not updated.
		/// </summary>
		public void AddItem( NumberItem item )
		{
			// Clean and save the number
			item.Number = item.CleanNumber();

			// See if there's already an interceptor for the phone number
			if(h_interceptors.ContainsKey(item.Number))
			{
				// Exit
				return;
			}

			try
			{
				// Create a new message interceptor
				MessageInterceptor mi = new MessageInterceptor(InterceptionAction.NotifyAndDelete, false);

				// Create a filter for the interceptor
				MessageCondition mc = new MessageCondition();
				mc.Property = MessageProperty.Sender;
				// Setup which message(s) we want the interceptor to intercept.
				// Longer numbers are matched with "contains", shorter ones exactly.
				mc.ComparisonType = item.Number.Length >= 7 ? MessagePropertyComparisonType.Contains : MessagePropertyComparisonType.Equal;
				mc.CaseSensitive = false;
				mc.ComparisonValue = item.Number;

				//Set the interception action on the message interceptor.
				mi.InterceptionAction = InterceptionAction.NotifyAndDelete;

				//Associate the message filter to the MessageInterceptor object 
				//before it is enabled
				mi.MessageCondition = mc;

				//Register MessageReceived event handler
				if(this.mieh == null)
				{
					this.mieh = new MessageInterceptorEventHandler(this.Interceptor_MessageReceived);
				}
				mi.MessageReceived += this.mieh;

				// Add the phone number to the table
				this.h_interceptors.Add( item.Number, mi );
				this.contact.Add( item.Number, item.Description );
			}
			catch (Exception){}
		}

		// Stop filtering and clear lists
		public void ClearList()
		{
			if(this.h_interceptors != null)
			{
				foreach ( MessageInterceptor mi in this.h_interceptors.Values )
				{
					try
					{
						mi.MessageReceived -= this.mieh;
						mi.Dispose();
					}
					catch (ApplicationLauncherEnableException ex)
					{
						FileManagement.Log( "ClearList", ex.Message );
					}
					catch{}
				}

				//Clear the table of interceptors
				this.h_interceptors.Clear();
				//Clear the contact names table
				this.contact.Clear();
			}
		}

		//The event that gets triggered when a text message is received
		private void Interceptor_MessageReceived(object sender, MessageInterceptorEventArgs e)
		{
			// Cast the event args as a SmsMessage
			SmsMessage sms = (SmsMessage)e.Message;

			// Grab the from number and the message body
			string fromNum = sms.From.Address;
			// Get contact
			string FromContact = this.GetContactName(fromNum);
			// Write to log
			WriteLog( fromNum, FromContact, sms.Body );
		}

		// Get contact name from the specified number
		private string GetContactName (string src)
		{
			//First check for exact match
			if( contact.ContainsKey(src) )
			{
				// Exact matches come first, so the suffix search below only runs for numbers
				// stored in a different format.
				return contact[src].ToString();
			}
			// Else loop thru to find last 7 digit match
			// If number is < 7 digits it will be a exact match from above
			int len =  src.Length;
			ICollection fromNumbers = this.contact.Keys;
			
			// Table order is not defined, so when several stored numbers share a suffix with the
			// sender, any one of them may be chosen.
			foreach( string number in fromNumbers)
			{
				// Full number is better then source, see if it contains the source
				if( number.Length > len )
				{
					if( number.EndsWith(src) == false )
					{
						// not the right number
						continue;
					}

					// src now holds a stored key, so the lookup below succeeds; numbers of equal
					// length but different digits never match.
					src = number;
			        break;
				}
				// Source is better then full number, see if it contains the full number
				else if( number.Length < len )
				{
					if( src.EndsWith(number) == false )
					{
						// not the right number
						continue;
					}

					src = number;
					break;
				}
			}
			
			if(contact.ContainsKey(src) )
			{
				return contact[src].ToString();
			}
			else
			{
				// When nothing matches, an empty name is returned instead of null.
				return string.Empty;
			}
		}

		// Write to the short message blocker log.
		private void WriteLog(string number, string name, string body)
		{
			// The name is looked up but not written, so each line holds only the time, the number
			// and the body, separated by tabs.
			string logEntry = string.Format( "{0}\t{1}\t{2}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm"), number, body );

			FileManagement.SaveFile( logFile, logEntry, FileMode.Append );
		}

		// Called by AppLauncherShellNotification when a number blocked by callblock has left a voicemail.
		// We need to remove the MWI icon if the number is blocked (user has disabled callblock during our timeout)
		public bool IsBlockSMS(string num)
		{
			num = NumberItem.CleanNumber(num);
			// The last ten digits are also tried, so "+15551234567" matches a stored "5551234567".
			// Only the full number and this ten-digit form are checked.
			if(this.h_interceptors.ContainsKey(num) || (num.Length >= 10 && h_interceptors.ContainsKey( num.Substring(num.Length - 10, 10))))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
