using System;
using System.Windows.Forms;

namespace SoldeRia.SecurityShield
{
	/// <summary>
	/// Add a virus to the processing queue
	/// process that queue in another thread
	/// </summary>
	public class VirusDetectionQueue
	{
		private static readonly VirusDetectionQueue instance = new VirusDetectionQueue();
		private System.Threading.Mutex vdQueueMutex;
		private System.Collections.Queue vdQueue;
		private bool processing;
		private ReportVirusDetectionDelegate d_soapDel;

		private VirusDetectionQueue() 
		{
			vdQueueMutex = new System.Threading.Mutex();
			vdQueue = new System.Collections.Queue();
		}

		public static VirusDetectionQueue GetInstance() 
		{
			return instance;
		}

		/// <summary>
		/// There's a problem here... if they don't pull the unplug
		/// the system will eventually go to sleep... Solution:
		/// wake the system up when something is queued--internal to class
		/// </summary>
		/// <param name="vd"></param>
		/// <returns></returns>
		public bool EnqueueDetection(VirusDetection vd)
		{
			bool result = true;
			try 
			{
				vdQueueMutex.WaitOne();
				// put member in virus list queue
				vdQueue.Enqueue(vd);
				// If Enqueue throws, the mutex is never released and later waits on it in other
				// threads block.
				vdQueueMutex.ReleaseMutex();
			}
			catch(System.Exception) 
			{
				result = false;
			}
			return result;

		}//end EnqueueDetecton

		private void ProcessVirusQueue() 
		{
			this.processing = true;
			// Sleep(0) yields the rest of the time slice to other ready threads.
			System.Threading.Thread.Sleep(0);
			ReportVirusDetectionDelegate reporter = this.d_soapDel;
			System.Threading.Thread.Sleep(0);

			// Count is read without the mutex, and the loop ends as soon as the queue is empty
			// once; items enqueued afterwards wait for another StartProcessing call.
			while (vdQueue.Count > 0)
			{
				VirusDetection virus = null;
				try 
				{
					vdQueueMutex.WaitOne();
					// Another thread may have taken the last item since Count was read; the mutex
					// is released even when Dequeue then throws on the empty queue.
					try
					{
						virus = (VirusDetection)vdQueue.Dequeue();
					}
					finally
					{
						vdQueueMutex.ReleaseMutex();
					}
					// call delegate
					reporter(virus);
				}
				catch(System.Exception) 
				{
					// A detection that could not be reported goes back on the queue and waits for
					// another StartProcessing call.
					if (virus != null)
					{
						EnqueueDetection(virus);
						break;
					}
				}
			}//end while
			this.processing = false;
		}//end ProcessVirusQueue

		public void StartProcessing(ReportVirusDetectionDelegate soapReporter) 
		{
			d_soapDel = soapReporter;
			// Each call starts a new thread, even while a previous one is still processing.
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(this.ProcessVirusQueue));
			t.Start();
			System.Threading.Thread.Sleep(0);
		}

		public bool IsProcessing 
		{
			get { return this.processing; }
		}
	}

	public class VirusDetection
	{
		private string m_filePath;
		private string m_virusName;
		private string m_virusId;
		private string m_dateTime;
		public VirusDetection(string filePath, string virusName, string virusId, string dateTime)
		{
			m_filePath = filePath;
			m_virusId = virusId;
			m_virusName = virusName;
			m_dateTime = dateTime;
		}

		public string FilePath 
		{
			get 
			{
				return m_filePath;
			}
		}
		public string VirusName 
		{
			get 
			{
				return m_virusName;
			}
		}
		public string VirusID 
		{
			get 
			{
				return m_virusId;
			}
		}
		public string Timestamp 
		{
			get 
			{
				return m_dateTime;
			}
		}

		public static VirusDetection ParseVirus(string filePath, string virusInfo, string dateTime)
		{
			string virusName, virusId;
			// Optional group 1 is leading digits plus a colon, group 2 the name text; for
			// "123:Foo.A" the name is "Foo.A" and the id "123:".
			System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(@"(\d*:)?([\w\. \#\(\)\-]+)");
			System.Text.RegularExpressions.Match m = rex.Match(virusInfo);
			if(m.Success == true)
			{
				try 
				{
					virusName = m.Groups[2].Captures[0].ToString();
				}
				catch(System.Exception) 
				{
					virusName = virusInfo;
				}
				try 
				{
					// With no numeric prefix Captures is empty and indexing throws, which leaves
					// the id empty.
					virusId = m.Groups[1].Captures[0].ToString();
					// Drops the trailing colon, so "123:" becomes "1.5.123".
					virusId = virusId.Remove(virusId.Length-1,1);
					virusId = "1.5." + virusId;
				}
				catch(System.Exception) 
				{
					virusId = String.Empty;
				}
			}
			else 			// no id, just store parameter strings
			{
				virusName = virusInfo;
				virusId = String.Empty;
			}
			return new VirusDetection(filePath, virusName, virusId, dateTime);
		}//end ParseVirus

		public static VirusDetection ParseVirus(string filePath, string virusInfo) 
		{
			// Timestamp defaults to local time as yyMMddHHmm, ten digits with minute resolution.
			return VirusDetection.ParseVirus(filePath,virusInfo,System.DateTime.Now.ToString("yyMMddHHmm"));
		}
	}//end class
}
