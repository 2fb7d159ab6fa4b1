using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SoldeRia.SecurityShield
{
	public class Scheduler
	{
		/// <summary>
		/// Single shared instance, created when the class is first used; obtained through
		/// GetInstance.
		/// </summary>
		private static Scheduler instance = new Scheduler();
		
		/// <summary>
		/// Layout matches the Win32 SYSTEMTIME: eight 16-bit fields in this order, as passed to
		/// CeRunAppAtTime.
		/// </summary>
		private struct SYSTEMTIME{
		  public ushort wYear;
		  public ushort wMonth;
		  public ushort wDayOfWeek;
		  public ushort wDay;
		  public ushort wHour;
		  public ushort wMinute;
		  public ushort wSecond;
		  public ushort wMilliseconds;
		}

       #region WindowsCE API calls
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool CeRunAppAtTime( string pwszAppName, ref SYSTEMTIME lpTime );
		
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int FileTimeToLocalFileTime(ref long lpFileTime, ref long lpLocalFileTime);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool FileTimeToSystemTime( ref long lpFileTime, ref SYSTEMTIME lpSystemTime);
		#endregion
		
		private Dictionary<ExtensionAPI.Commands, DateTime> m_events;
		private Dictionary<ExtensionAPI.Commands, TimeSpan> m_recurring;
		private object m_lock;
		private Mutex m_sync;
		private System.Threading.Timer m_timer;
		public event CommandDelegate TimerHit;
		private Mutex recalctex = new Mutex();
		private ExtensionAPI.Commands m_nextCommand = ExtensionAPI.Commands.MaxEnum;

		private Scheduler(){
			m_lock = new object();
			m_events = new Dictionary<ExtensionAPI.Commands, DateTime>();
			m_recurring = new Dictionary<ExtensionAPI.Commands, TimeSpan>();
			m_sync = new Mutex();
		}

		public static Scheduler GetInstance()
		{
			return instance;
		}
		
		public bool Enqueue(DateTime absoluteTime, ExtensionAPI.Commands command){
			return EnqueueAndProcess(absoluteTime, command);
		}

		public bool Enqueue(TimeSpan relativeTime, ExtensionAPI.Commands command){
			return Enqueue(DateTime.Now.Add(relativeTime), command);
		}

		private bool Dequeue(ExtensionAPI.Commands command){
			bool retval = false;
            
			lock(m_lock){
				try{
					if(m_events.ContainsKey(command))
					{
						m_events.Remove(command);
						// Forgets the tracked next command so QuickTimerCheck does not try to
						// re-arm a removed event.
						if(m_nextCommand == command)
						{
							m_nextCommand = ExtensionAPI.Commands.MaxEnum;
						}
						retval = true;
					}
				}catch(Exception){}
			}
			return retval;
		}


		public bool RegisterRecurringEvent(TimeSpan delayUntilFirstEvent, TimeSpan periodBetweenEvents, ExtensionAPI.Commands command){
			// A zero period would make the command due again immediately on every recalculation,
			// so it is refused.
			if(periodBetweenEvents == TimeSpan.Zero)
				return false;

			bool retval = true;
			lock(m_lock){
				if(m_recurring.ContainsKey(command))
				{
					m_recurring[command] = periodBetweenEvents;
				}else{
					m_recurring.Add(command, periodBetweenEvents);
				}

			}
			retval = Enqueue(delayUntilFirstEvent, command);
			return retval;
		}
		
		public bool RegisterRecurringEvent(TimeSpan periodBetweenEvents, ExtensionAPI.Commands command){
			// With no separate first delay, the first run comes one full period after
			// registration.
			return RegisterRecurringEvent(periodBetweenEvents, periodBetweenEvents, command);
		}

		public bool UnregisterRecurringEvent(ExtensionAPI.Commands command, bool dequeueNextEvent){
			bool retval = true;
			lock(m_lock){
				try{
					if(m_recurring.ContainsKey(command))
					{
						m_recurring.Remove(command);
					}
					if(dequeueNextEvent && m_events.ContainsKey(command))
					{
						m_events.Remove(command);
					}
				}catch(Exception){
					retval = false;
				}
			}
			return retval;
		}


		//tells the scheduler that the occurr at dt, and will manage the timers and calling to make sure the corresponding event is called at that time
		// - returns true on success, false on failure
		private bool EnqueueAndProcess(DateTime dt, ExtensionAPI.Commands command){
			if(dt.Equals(null) || command.Equals(null))
				return false;
			bool retval = false;
			// A time already reached runs the command at once on the caller's thread instead of
			// queuing it.
			if(DateTime.Compare(dt, DateTime.Now) > 0 )
			{
				lock(m_lock){
					// Each command holds at most one pending time; enqueuing it again replaces the
					// earlier time.
					if(m_events.ContainsKey(command))
						m_events[command] = dt;
					else
						m_events.Add(command, dt);
				}
                
				RecalculateNextEvent();
				retval = true;
			}else{
				DoCommand(command);
				retval = true;
			}
			return retval;
		}

        public void QuickTimerCheck()
        {
            int retval = 0;
            ExtensionAPI.Commands command;
            DateTime dt;
            TimeSpan ts;
        
			lock(m_lock){
				retval = m_events.Count;
			}
            // Re-arms the timer from the stored next event. This is useful after the process has
            // restarted or the device has woken.
            if (m_nextCommand != ExtensionAPI.Commands.MaxEnum && retval > 0)
            {
                command = m_nextCommand;
                if (this.IsEnqueued(command))
                {
                    try
                    {
                        lock(m_lock){
                            dt = m_events[command];
                        }
                        // The next event has already passed, so a full recalculation runs it and
                        // picks the following one.
                        if (DateTime.Compare(dt, DateTime.Now) < 0)
                        {
                            this.RecalculateNextEvent();
                        }
                        else
                        {
                            ts = dt.Subtract(DateTime.Now);
                            this.SetTimer(ts, command);
                        }
                    }
                    catch (InvalidOperationException) { }
                    catch (Exception) { }
                }
                else
                {
                    this.RecalculateNextEvent();
                }
            }
        }
		
		//tells of a next event that should occur (from either a recurring event or an explicit event)
		// - returns true on success, false on failure
		// for the recurring events, once the boundary is hit, should recalculate the next event
		private void RecalculateNextEvent(){
			// Serialises recalculation between enqueue, QuickTimerCheck and timer callbacks,
			// because each path ends by replacing the single shared timer.
			recalctex.WaitOne();
			DateTime now = DateTime.Now;			
			
			TimeSpan minimum;
			DateTime dest;
			int countEvents = 0;
			ExtensionAPI.Commands cmdForMinimum;
			ArrayList toInvoke;

			lock(m_lock){
				// Each recurring command that has no pending event gets one a full period from
				// now. This is how recurring events re-arm after firing.
				foreach(KeyValuePair<ExtensionAPI.Commands, TimeSpan> kvp in m_recurring)
				{
					if(!m_events.ContainsKey(kvp.Key)){
						minimum = kvp.Value;
						dest = now.Add(minimum);
						m_events.Add(kvp.Key, dest);
					}
				}
			}

				lock(m_lock){
					countEvents = m_events.Count;
				}
				if(countEvents == 0)
				{
					m_nextCommand = ExtensionAPI.Commands.MaxEnum;
					recalctex.ReleaseMutex();
					return;
				}
		
				// If only overdue one-shot events are found, the timer is armed with doNothing,
				// which DoCommand ignores. The expiry then only triggers another recalculation.
				cmdForMinimum = ExtensionAPI.Commands.doNothing;
				// Starting bound of 48 days and 1 hour. Any pending event sooner than this, or any
				// recurring period shorter than this, replaces it.
				minimum = new TimeSpan(48, 1,0,0);	//just to set a large upper bound for the unlikely case that m_events.Count > 0
				toInvoke = new ArrayList();
		
				lock(m_lock){
					foreach(KeyValuePair<ExtensionAPI.Commands, DateTime> kvp in m_events){
						ExtensionAPI.Commands cmd = kvp.Key;
						DateTime d = kvp.Value;
						TimeSpan diff = d.Subtract(now);
						// diff <= -diff holds only when diff is zero or negative, so this branch
						// takes every event that is due now or overdue.
						if(diff <= diff.Negate())
						{//diff <= 0
							toInvoke.Add(cmd);
							if(m_recurring.ContainsKey(cmd)){							
								// An overdue recurring command is run, then re-added one period
								// from now, so its period is the earliest the timer needs to wake
								// for it.
								TimeSpan recurring = m_recurring[cmd];
								if(recurring < minimum)
								{
									minimum = recurring;
									cmdForMinimum = cmd;
								}
							}
						}else{
							if(diff < minimum){
	                        	minimum = diff;
								cmdForMinimum = cmd;
							}
	                    }
	                }
	            }

				// Commands run outside m_lock, so TimerHit handlers can call back into
				// the scheduler without contending for that lock.
				foreach(ExtensionAPI.Commands cmd in toInvoke){
					Dequeue(cmd);
					DoCommand(cmd);
					lock(m_lock){
						if(m_recurring.ContainsKey(cmd) && !m_events.ContainsKey(cmd))
							m_events.Add(cmd, now.Add(m_recurring[cmd]));
					}
				}
		        SetTimer(minimum, cmdForMinimum);
	        recalctex.ReleaseMutex();		
		}

		private void DoCommand(ExtensionAPI.Commands command){
			try{
				if(command != ExtensionAPI.Commands.doNothing)
				{
					if(TimerHit != null)
						TimerHit(command);
				}
			}catch(TypeLoadException){
			}
		}

		public bool IsEnqueued(ExtensionAPI.Commands command){
			bool retval = false;
			lock(m_lock){
				retval = m_events.ContainsKey(command);
			}
			return retval;
		}

		public int QueuedCommands{
			get{
				int retval = 0;
				lock(m_lock){
					retval = m_events.Count;
				}
				return retval;
			}
		}

		public TimeSpan GetRecurringEventPeriod(ExtensionAPI.Commands command)
		{
			bool hasKey = false;
			lock(m_lock){
				hasKey = m_recurring.ContainsKey(command);
			}
			// Throws TimerNotSetException when the command has no recurring period.
			if(hasKey)
			{
				lock(m_lock){
					return m_recurring[command];
				}
			}else
				throw new TimerNotSetException(command);
		}
		
		private bool SetTimer(TimeSpan ts, ExtensionAPI.Commands command)
		{
			bool retval = true;
			// Long waits are capped at 21 days. When the capped timer expires, TimerExpired finds
			// no event for the command to run and recalculates the remaining wait.
			if(ts > new TimeSpan(21, 0,0,0))
			{
				ts = new TimeSpan(21, 0,0,0);
				command = ExtensionAPI.Commands.doNothing;
			}
			try{
				// QuickTimerCheck reads this to decide which pending event to re-arm.
				m_nextCommand = command;
				if(m_timer!=null)
				{
					// Only one timer exists at a time. Arming a new one drops the previous wait,
					// so the wait passed in must be the soonest one.
					m_timer.Dispose();
				}
				m_timer = new System.Threading.Timer(new TimerCallback(TimerExpired), command, (long)(uint)ts.TotalMilliseconds, -1L);
			//submit a timer with magnitude ts
			//on expiration, fire the timerupdate
				string filename = System.IO.Path.GetFullPath(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
				// Besides the in-process timer, the device is asked to launch this assembly at the
				// same moment, so the work can happen after the device has slept.
				RunAppAtTime(filename, ts, command);
			}catch(Exception){
				retval = false;
			}
			return retval;
		}

		private void TimerExpired(object state){
			ExtensionAPI.Commands command = (ExtensionAPI.Commands)state;
			// Runs the command only if it was still queued, so a command dequeued or unregistered
			// in the meantime does not fire.
			bool exists = Dequeue(command);
			if(exists)
				DoCommand(command);
			RecalculateNextEvent();
		}
		
		//This function is used to set an application to be executed at a certain DateTime
		//The following commands will be perfomed
		//1. RunAppAtTime method will be use to setup the application
		public void RunAppAtTime(string applicationEvent, DateTime startTime, ExtensionAPI.Commands command)
		{
			m_nextCommand = command;

			long ft = startTime.ToFileTime();
			long localFiletime = 0;
			//Declare a new SYSTEMTIME structure
			SYSTEMTIME st = new SYSTEMTIME();

			//Convert the startTime DateTime to FileTime
			FileTimeToLocalFileTime(ref ft, ref localFiletime);
			
			//Convert the FileTime to SystemTime struct
			FileTimeToSystemTime(ref localFiletime, ref st);
            
			//Execute the application at the specified time
			CeRunAppAtTime(applicationEvent, ref st);
					
		}
		
		//This function is used to set an application to be executed after certain time/date difference
		//The following commands will be perfomed
		//1. Get the current time using DateTime.Now
		//2. RunAppAtTime method will be use to setup the application
		public void RunAppAtTime(string applicationEvent, TimeSpan timeDisplacement, ExtensionAPI.Commands command)
		{
			//Get the current time
			DateTime absoluteTime = DateTime.Now+timeDisplacement;

			//Execute the application after time has elapsed
			RunAppAtTime(applicationEvent, absoluteTime, command);
		}	
	}
	public class TimerNotSetException : Exception{
		ExtensionAPI.Commands m_command;
		public TimerNotSetException(ExtensionAPI.Commands command)
		{
			m_command = command;
		}
		public ExtensionAPI.Commands Command{
			get{
				return m_command;
			}
		}
	}
}
