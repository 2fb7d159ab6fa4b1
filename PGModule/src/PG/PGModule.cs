using System;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using Shared;
using SoldeRia.CustomControls;
using ExtensionAPI;
using SoldeRia.SecurityShield;

namespace SoldeRia.PG
{
	public class PGModule : IPGModule, ICommandPasser
	{
		private bool m_callBlock;
		private bool m_msgBlock;
		private bool m_shortBlock;
		SendCommandDelegate m_comDel;

		/// <summary>
		/// MessageFilter instance.
		/// </summary>
		private static MessageFilter mf;
		/// <summary>
		/// CallFilter instance.
		/// </summary>
		private static CallFilter cf;


		#region Constructor: PGModule
		public PGModule()
		{
			PGModule.SetIgnoreCallRegVal(false);
		}
		#endregion


		#region Attributes

		public bool CallBlock
		{
			get{ return this.m_callBlock;}
		}

		public bool MessageBlock
		{
			get{ return this.m_msgBlock;}
		}

		public bool ShortcodeBlock
		{
			get{ return this.m_shortBlock;}
		}

		public Shared.SendCommandDelegate CommandDelegate {
			set { this.m_comDel = value; }
		}
		#endregion


		#region Functions: Set Block Calls/Messages
		/// <summary>
		/// Enable or disable call blocking.
		/// </summary>
		/// <param name="enable"></param>
		/// <returns>True on success, false on failure.</returns>
		public bool SetCallBlock(bool enable)
		{
			bool success = false;
			if(PGModule.cf == null)
			{
				PGModule.cf = CallFilter.GetInstance();
				PGModule.cf.SendCallFeedback += new ExtensionAPI.CallFeedBack(cf_SendCallFeedback);
			}

			if(enable)
			{
				// Call filtering is started or stopped through its own singleton, and the feedback
				// handler is attached only once, on first use.
				PGModule.cf.OnFilterStart();
			}
			else
			{
				PGModule.cf.OnFilterStop();
			}

			this.m_callBlock = enable;
			success = true;

			return success;
		}


		/// <summary>
		/// Enable or disable message blocking.
		/// </summary>
		/// <param name="enable"></param>
		/// <returns>True on success, false on failure.</returns>
		public bool SetMessageBlock(bool enable)
		{
			bool success = false;
			if(mf == null)
			{
				mf = MessageFilter.GetInstance();
			}

			if(enable)
			{
				// A start only attaches handlers to interceptors that already exist, so LoadLists
				// must fill them first.
				mf.OnFilterStart();
			}
			else
			{
				mf.OnFilterStop();
			}

			this.m_msgBlock = enable;
			success = true;

			return success;
		}


		/// <summary>
		/// The common name of the module which can be used in log messages and 
		/// UI messaging without including any confusing abreviations which end
		/// users may not recognize.
		/// </summary>
		public string Name
		{
			get{ return "AntiSpam"; }
		}

		#endregion


		#region LoadLists
		/// <summary>
		/// Load the block and allow lists.
		/// Applies the lists to managed filters if necessary.
		/// </summary>
		public int LoadLists ()
		{
			// Since this function may have been spawned in a thread (called by a timer)
			// we need to make sure the filter is properly set up
			if( !this.CallBlock && !this.MessageBlock )
			{
				// Don't bother doing anything
				return 0;
			}
			// If the two flags differ, the mismatch is logged but the lists are still loaded.
			if( this.CallBlock != this.MessageBlock )
			{
				// This should never happen - most likely scenario if it does is bad file found so corrected value
				// was saved on the file, but this does not affect registry values.
				// Log it.
				FileManagement.Log( "PG Settings Mismatch", "Callblock and Messageblock are not in sync, check PGModule.LoadLists()." );
			}

			NumberItem [] numberList = NumberItem.StaticLoadLists();

			return this.ApplyData(numberList);
		}
		#endregion

		#region ApplyData
		/// <summary>
		/// Suspend all filters, load the data into the filter, start the filters.
		/// </summary>
		/// <param name="numberList"></param>
		private int ApplyData( NumberItem [] numberList )
		{
			if(mf == null)
			{
				mf = MessageFilter.GetInstance();
			}
			if(cf == null)
			{
				cf = CallFilter.GetInstance();
			}

			// Remove what ever we have
			PGRuleControl.ClearLists();

			// Load
			int count = 0;
			foreach( NumberItem item in numberList )
			{
				try 
				{
					if(PGRuleControl.AddNumber(item))
					{
						count++;
					}
				}
				catch (InvalidCastException inEx)
				{
					string Text = inEx.Message;
				}
				catch (Exception ex)
				{
					string Text = ex.Message;
				}
			}
			// The count covers only the items the rule control accepted; items that failed or
			// threw are skipped without notice.
			return count;
		}
		#endregion

		void cf_SendCallFeedback(object sender, FeedbackArgs e)
		{
			bool block = true;
			bool allow = true;
			NumberItem[] numberList = NumberItem.StaticLoadLists();

			// The new ID is the list length plus one, so if earlier deletes left gaps it can
			// collide with an ID already stored.
			NumberItem ni = new NumberItem( (ushort)(numberList.Length + 1), e.Number, e.Description, block, allow, false );
			NumberItem [] newList = new NumberItem[numberList.Length + 1];
			numberList.CopyTo( newList, 0);
			// CopyTo fills every slot except the last, which stays free for the new item,
			// including when the list was empty.
			if( newList.Length > 1 )
			{
				// Add the new list item
				newList[newList.Length - 1] = ni;
			}
			else
			{
				// Only new item in the list
				newList[0] = ni;
			}

			// The whole list is rewritten on every feedback, without touching the GUI's table. An
			// open PGGUI will not see the change until it reloads.
			NumberItem.SaveLists( newList );

			// Tell other processess the list was updated
			ControllerClient.GetController().SendCommand(Commands.PassPGEvent);
		}


		#region Shortcode and IgnoreCall support

		#region SetShortcodeBlock
		public bool SetShortcodeBlock(bool enable)
		{
			this.m_shortBlock = enable;
			return SetSCRegVal(enable);
		}
		#endregion


		#region SetSCRegVal
		public static bool SetSCRegVal( bool enable )
		{
			// Blocking is stored as 42 and off as 0; the registry is flushed only when the write
			// succeeds.
			int value = enable? 42:0;
			bool result = Utility.SetRegistryValue( "Scode", value );
			if(result)
			{
				Utility.FlushRegistry();
			}
			return result;
		}
		#endregion


		#region SetIgnoreCallRegVal
		public static bool SetIgnoreCallRegVal( bool enable )
		{
			string value = enable? "1":"0";
			// This value is stored as the string "1" or "0", not as a number, and
			// GetIgnoreCallRegVal compares against "1".
			bool result = Utility.SetRegistryValue( "IgnoreCallFiltering", value );
			return result;
		}
		#endregion


		#region GetIgnoreCallRegVal
		public static bool GetIgnoreCallRegVal()
		{
			// A missing value reads as "0", so by default calls are still filtered.
			string value = Utility.GetRegistryValue( "IgnoreCallFiltering", "0");
			if(value == "1")
			{
				return true;
			}
			return false;
		}
		#endregion

		#endregion
		
	}
}
