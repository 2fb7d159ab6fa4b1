/*
 * Shows the security modules found by a ModuleLoader as a one-click list and launches the chosen
 * one, gated by the license state and per-module permissions from the ProfileManager profile. A
 * caller must assign ParentLoader and then call AddModulesToList, which fills three parallel
 * collections: list rows, their icons, and loadedModule, which maps each row index to a module
 * name. Selecting a row stores the matching Display*Module method in d_DisplayModule, and
 * activating a row checks the license before running that stored delegate. When the product is not
 * registered, activation can raise ReadyToRegister for the host to handle.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SoldeRia;
using Shared;

namespace SoldeRia.CustomControls
{
	/// <summary>
	/// Description of LauncherControl.
	/// </summary>
	public class LauncherControl : System.Windows.Forms.Control
	{
		private const int _SecurityShield_Index_VirusGuard  = 0;
		private const int _SecurityShield_Index_FireWall    = 1;
		private const int _SecurityShield_Index_PointGuard  = 2;
		
		private System.Windows.Forms.ListView listSecurityShield;
		private System.Windows.Forms.ColumnHeader listSecurityShield_Description;
		private System.Windows.Forms.MainMenu mainMenu1;
		
		private System.Windows.Forms.ImageList largeIconList = new System.Windows.Forms.ImageList();
		
		private delegate void DisplayModule();
		
		/// <summary>
		/// Set by SelectedIndexChanged and run by ShowSelectedList on activation; it stays null
		/// until a recognised row has been selected.
		/// </summary>
		private DisplayModule d_DisplayModule;
		
		private SoldeRia.ModuleLoader m_loader;
		
		private SoldeRia.SecurityShield.ProfileManager profman;
		
		private System.EventHandler ReadyToRegisterEvent;
		
		// Collection key is used as a unique ImageIndex
		// in the list. return value is name of module.
		// this value is used in a switch to determine
		// which module to launch.
		private Hashtable loadedModule = new Hashtable();
		
		public LauncherControl()
		{
			InitializeComponent();
			
			// Cached profile whose load permissions are read when building the list and when
			// launching; ItemActivate fetches the license state from a fresh profile instead.
			profman = SoldeRia.SecurityShield.ProfileManager.GetProfile();
			
			listSecurityShield.ItemActivate += new EventHandler(listSecurityShield_ItemActivate);
			listSecurityShield.SelectedIndexChanged += new EventHandler(listSecurityShield_SelectedIndexChanged);
		}
		
		
		private void listSecurityShield_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The event also fires when the selection is cleared, leaving no index to look up.
			if (listSecurityShield.SelectedIndices.Count <= 0) { return; }
			
			int Index;
			DisplayModule mod;
			Index = listSecurityShield.SelectedIndices[0];
			  
			string key = "";
			
			if (loadedModule.ContainsKey(Index))
			{
				key = loadedModule[Index].ToString();
			}
			      
			// The stored module name is matched exactly against these lowercase keys; an unmatched
			// or missing key returns early and leaves the previously chosen delegate in place.
			switch (key) {
				case "avmodule":
					mod = new DisplayModule(this.DisplayAVModule);
					break;
				case "fwmodule":
					mod = new DisplayModule(this.DisplayFWModule);
					break;
				case "pgmodule":
					mod = new DisplayModule(this.DisplayPGModule);
					break;
				case "scmodule":
					mod = new DisplayModule(this.DisplaySCModule);
					break;		
				case "brmodule":
					mod = new DisplayModule(this.DisplayBRModule);
					break;			
				default:
					return;
			}
			d_DisplayModule = mod;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			
			base.Dispose( disposing );
		}
		
		private void InitializeComponent() {

			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			
				
			this.listSecurityShield = new System.Windows.Forms.ListView();
			this.listSecurityShield_Description = new System.Windows.Forms.ColumnHeader();

			//
			// listSecurityShield
			//
			this.listSecurityShield.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.listSecurityShield.Columns.Add(listSecurityShield_Description);
			this.listSecurityShield.FullRowSelect = true;
			
			this.listSecurityShield.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listSecurityShield.Location = new System.Drawing.Point(0, 0);
			this.listSecurityShield.Size = new System.Drawing.Size(240, 192);
			
			this.listSecurityShield_Description.Text = "";
			this.listSecurityShield_Description.Width = 242;
			
			//
			// LauncherControl
			//
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.listSecurityShield);
			this.Text = "Launcher";
			this.Resize += new System.EventHandler(this.Launcher_Resize);
			this.GotFocus += new System.EventHandler(this.Launcher_OnFocus);

		}
		
		private void Launcher_Resize(object sender, System.EventArgs e)
		{
			// Keeps the list filling the whole control whenever it is resized.
			this.listSecurityShield.Width = Width;
			this.listSecurityShield.Height = Height;
		}
		
		private void Launcher_OnFocus(object sender, System.EventArgs e)
		{
			// Hands focus straight to the list whenever the control itself gains focus.
			this.listSecurityShield.Focus();
		}
		
		private void listSecurityShield_ItemActivate(object sender, System.EventArgs e)
		{
			// Reads the license from a freshly fetched profile on each activation rather than from
			// the cached profman.
			SoldeRia.LicenseStates state = SoldeRia.SecurityShield.ProfileManager.GetProfile().GetLicenseState();
			switch(state) {
				case LicenseStates.Expired:
					MessageBox.Show("Your license has expired. Your device is vulnerable to virus, malware, and spam attacks. Please contact your application provider to renew.",
					                 "Account Info", 
					                 MessageBoxButtons.OK, 
					                 MessageBoxIcon.Exclamation, 
					                 MessageBoxDefaultButton.Button1);
					break;
				case LicenseStates.Valid:
					ShowSelectedList();
					break;
				// Any state other than Expired or Valid is treated as unregistered; answering Yes
				// raises ReadyToRegister for the host.
				case LicenseStates.NotRegistered:
				default: 
					DialogResult result = MessageBox.Show("This product has not been registered. Would you like to register now?", 
					                               "Not Registered", 
					                               MessageBoxButtons.YesNo, 
					                               MessageBoxIcon.Question, 
					                               MessageBoxDefaultButton.Button1);
					if (result == DialogResult.Yes) {
						OnReadyToRegister(new EventArgs());
					}
					break;
			}
				
		}
		
		/// <summary>
		/// Backed by the private ReadyToRegisterEvent field so that OnReadyToRegister can invoke
		/// the subscribers directly.
		/// </summary>
		public event System.EventHandler ReadyToRegister {
			add {
				ReadyToRegisterEvent += value;
			}
			remove {
				ReadyToRegisterEvent -= value;
			}
		}
		
		public void OnReadyToRegister(EventArgs e)
		{
			// With no subscribers the registration request is dropped.
			if (ReadyToRegisterEvent != null)  {
				ReadyToRegisterEvent(this, e);
			}
		}
		
		public void AddModulesToList()
		{
			// ParentLoader has to be set before the list can be built.
			if (m_loader == null)
				throw new NullReferenceException("Use ParentLoader property to assign ModuleLoader object first.");

			// All three collections are cleared together so row indices, image indices and
			// loadedModule keys restart from zero.
			this.loadedModule.Clear();
			this.listSecurityShield.Items.Clear();
			largeIconList.Images.Clear();
			
			int nHiDPI = SoldeRia.Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
			// An IsHiDPI result of 2 selects 64x64 icons; any other result gives 32x32.
			if (nHiDPI == 2)
				largeIconList.ImageSize = new Size(64, 64);
			else
				largeIconList.ImageSize = new Size(32, 32);
					

			// Without a valid license the list stays empty after clearing, so nothing can be
			// launched.
			if (profman.GetLicenseState() != LicenseStates.Valid) {
				return;
			}
			
			if (m_loader.FindModules())
			{
				foreach (string name in m_loader.GetFoundModules())
				{
					if (IsModuleEnabled(name))
					{
						System.Windows.Forms.ListViewItem item;
						item = new ListViewItem();
						
						// The name and icon are fetched and the icon stored before the row is
						// added; if any of these steps throws, the module is skipped and neither
						// the rows nor loadedModule grow. For example, if the second of three
						// enabled modules fails, the third gets ImageIndex 1 and loadedModule key
						// 1.
						try {
							item.Text = SoldeRia.ModuleLoader.GetDescriptiveName(name);
							item.ImageIndex = listSecurityShield.Items.Count;
							System.Drawing.Image img = m_loader.GetBitmap(name);

							largeIconList.Images.Add(img);
						}
						catch (Exception) {
							continue;
						}
						
						listSecurityShield.Items.Add(item);
						loadedModule.Add(loadedModule.Count, name);
					}
				}
				
				if (largeIconList != null)
				{
					// Rows only show their icons once the image list is attached here.
					listSecurityShield.LargeImageList = largeIconList;
				}
			}
		}
		
		private bool IsModuleEnabled(string moduleName)
		{
			bool ret = false;

			try
			{      
				// Lowercasing makes this match case-insensitive; unknown names and any exception
				// from the profile both yield false.
				switch(moduleName.ToLower()) {
					case "avmodule":
						ret = profman.AVLoadAllowed;
						break;
					case "fwmodule":
						ret = profman.FWLoadAllowed;
						break;
					case "pgmodule":
						ret = profman.PGLoadAllowed;
						break;
					case "scmodule":
						ret = profman.SCLoadAllowed;
						break;
					case "brmodule":
						ret = profman.BRLoadAllowed;
						break;
					default:
						ret = false;
						break;
				}
		
			}
			catch (Exception) {
				ret = false;
			}
			return ret;
		}
		
		private void DisplayAVModule()
		{
			
			// Rechecks the permission at launch instead of relying on the filter in
			// AddModulesToList; exceptions from the loader are swallowed, and a module the loader
			// does not report as existing does nothing.
			if (profman.AVLoadAllowed) {
				try
				{
					if (m_loader.ModuleExists("AVModule"))
					{
						m_loader.StartForm("AVModule");
					}
				}
				catch(Exception)
				{
				}
			}
			else
				DisplayDisabledModuleMessage();
		}
		
		private void DisplayFWModule()
		{
			// Same steps as DisplayAVModule, for the FWModule form.
			if (profman.FWLoadAllowed) {      
				try
				{
					if (m_loader.ModuleExists("FWModule"))
					{
						m_loader.StartForm("FWModule");
					}
				}
				catch(Exception)
				{
				}
			}
			else
				DisplayDisabledModuleMessage();
		}
		
		private void DisplayPGModule()
		{
			if (profman.PGLoadAllowed) {
				try
				{
					if (m_loader.ModuleExists("PGModule"))
					{
						m_loader.StartForm("PGModule");
					}
				}
				catch(Exception)
				{
				}
			}
			else
				DisplayDisabledModuleMessage();
		}
		
		private void DisplaySCModule()
		{
			if (profman.SCLoadAllowed) {			
				try
				{
					if (m_loader.ModuleExists("SCModule"))
					{
						m_loader.StartForm("SCModule");
					}
				}
				catch(Exception)
				{
				}
			}
			else
				DisplayDisabledModuleMessage();
		}
		
		private void DisplayBRModule()
		{
			if (profman.BRLoadAllowed) {			
				try
				{
					if (m_loader.ModuleExists("BRModule"))
					{
						m_loader.StartForm("BRModule");
					}
				}
				catch(Exception)
				{
				}
			}
			else
				DisplayDisabledModuleMessage();
		}
		
		/// <summary>
		/// Shown by whichever Display*Module method finds its profile flag false.
		/// </summary>
		private void DisplayDisabledModuleMessage()
		{
			MessageBox.Show("This module is currently disabled. Update your profile and try again if you feel that this message is in error.",
			                "Module Disabled", 
			                MessageBoxButtons.OK, 
			                MessageBoxIcon.Exclamation, 
			                MessageBoxDefaultButton.Button1);
		}
		
		private void ShowSelectedList()
		{
			// Null when a row is activated before any recognised row has been selected; activation
			// then does nothing.
			if (d_DisplayModule != null)
			{
				d_DisplayModule();
			}
		}
		
		private void localizeStrings()
		{
		}
		
		/// <summary>
		/// Write-only; AddModulesToList throws until this is set.
		/// </summary>
		public SoldeRia.ModuleLoader ParentLoader
		{
			set { m_loader = value; }
		}
	}
}
