/*
 * Declares enums for the targeted applications, periodic tasks and kinds of last update, plus
 * delegate signatures for reporting virus detections and SOAP errors and events; no state or logic
 * lives here.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Microsoft.WindowsMobile.PocketOutlook;
using NetApp = Microsoft.WindowsCE.Forms;

using ExtensionAPI;

namespace SoldeRia
{
	namespace SecurityShield
	{
		/// <summary>
		/// Targeted Applications
		/// </summary>
		public enum TargetApps
		{
			/// <summary>
			/// SMobile.ModuleLoader.exe
			/// </summary>
			ModuleLoader,
			/// <summary>
			/// Launcher.exe
			/// </summary>
			Launcher
		}
		public enum Periods 
		{ 
			AVUpdate,
			AVScan,
			ControlLogSend
		}

		public enum LastUpdateTypes
		{
			UpdatedAV,
			UpdatedProfile,
			Scanned,
			Reminder,
			LogsSent,
			GPSLocate
		}

		/// <summary>
		/// Callback handed a VirusDetection so each detection can be reported as it occurs.
		/// </summary>
		public delegate void ReportVirusDetectionDelegate(VirusDetection vd);
		public delegate void SoapErrorHandler(object sender, SOAPErrorArgs e);
		public delegate void SoapEventHandler(object sender, SOAPEventArgs e);
	}
}
