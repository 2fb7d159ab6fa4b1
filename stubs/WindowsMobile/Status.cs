// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile.Status, the phone's call state
// and the SystemState objects told of its changes. On the phone the radio changes the state; here
// SystemState.SimulateIncomingCall and SystemState.SimulateCallEnded do, called by a test or a tool.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        PhoneIncomingCall
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class ChangeEventArgs : EventArgs
    {
    }

    public class SystemState
    {
        private static readonly List<SystemState> watching = new List<SystemState>();
        private static string lastCallerNumber = string.Empty;
        private static string lastCallerName = string.Empty;
        private readonly SystemProperty property;
        private ChangeEventHandler changed;

        /// <summary>
        /// Changed is raised on the thread that changes the state, whatever useFormThread says.
        /// </summary>
        public SystemState(SystemProperty property, bool useFormThread)
        {
            this.property = property;
        }

        public SystemProperty Property
        {
            get { return property; }
        }

        /// <summary>
        /// An object is told of changes while it has a handler attached.
        /// </summary>
        public event ChangeEventHandler Changed
        {
            add
            {
                lock (watching)
                {
                    if (changed == null)
                        watching.Add(this);
                    changed += value;
                }
            }
            remove
            {
                lock (watching)
                {
                    changed -= value;
                    if (changed == null)
                        watching.Remove(this);
                }
            }
        }

        public static bool PhoneIncomingCall { get; private set; }

        public static bool PhoneCallTalking { get; private set; }

        public static bool PhoneMissedCall { get; private set; }

        /// <summary>
        /// The number of the call ringing now, "" while none rings.
        /// </summary>
        public static string PhoneIncomingCallerNumber { get; private set; } = string.Empty;

        public static string PhoneLastIncomingCallerNumber
        {
            get { return lastCallerNumber; }
        }

        public static string PhoneLastIncomingCallerName
        {
            get { return lastCallerName; }
        }

        /// <summary>
        /// Test hook: a call from number (caller ID name, may be "") starts ringing.
        /// PhoneIncomingCall turns true and PhoneIncomingCallerNumber is the number.
        /// </summary>
        public static void SimulateIncomingCall(string number, string name)
        {
            lastCallerNumber = number ?? string.Empty;
            lastCallerName = name ?? string.Empty;
            PhoneIncomingCallerNumber = lastCallerNumber;
            PhoneCallTalking = false;
            PhoneIncomingCall = true;
            Raise(SystemProperty.PhoneIncomingCall);
        }

        /// <summary>
        /// Test hook: the ringing call ends, missed (never answered) or answered and hung up.
        /// PhoneIncomingCall turns false, PhoneMissedCall tells which, and the watchers of
        /// PhoneIncomingCall are told.
        /// </summary>
        public static void SimulateCallEnded(bool missed)
        {
            PhoneCallTalking = false;
            PhoneMissedCall = missed;
            PhoneIncomingCall = false;
            PhoneIncomingCallerNumber = string.Empty;
            Raise(SystemProperty.PhoneIncomingCall);
        }

        private static void Raise(SystemProperty property)
        {
            List<KeyValuePair<SystemState, ChangeEventHandler>> targets = new List<KeyValuePair<SystemState, ChangeEventHandler>>();
            lock (watching)
            {
                foreach (SystemState s in watching)
                {
                    if (s.property == property)
                        targets.Add(new KeyValuePair<SystemState, ChangeEventHandler>(s, s.changed));
                }
            }
            foreach (KeyValuePair<SystemState, ChangeEventHandler> t in targets)
                t.Value(t.Key, new ChangeEventArgs());
        }
    }
}
