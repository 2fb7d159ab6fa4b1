// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile.PocketOutlook.MessageInterception,
// the interceptors that are told of incoming text messages. On the phone the message store hands
// each incoming SMS to them; here MessageInterceptor.DeliverSms does, called by a test or a tool.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    public enum InterceptionAction
    {
        NotifyAndDelete
    }

    public enum MessageProperty
    {
        Sender
    }

    public enum MessagePropertyComparisonType
    {
        Equal,
        Contains
    }

    public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

    public class MessageInterceptorEventArgs : EventArgs
    {
        private readonly SmsMessage message;

        internal MessageInterceptorEventArgs(SmsMessage message)
        {
            this.message = message;
        }

        public SmsMessage Message
        {
            get { return message; }
        }
    }

    /// <summary>
    /// Which messages an interceptor is told of: those whose property compares as asked with
    /// ComparisonValue.
    /// </summary>
    public class MessageCondition
    {
        public MessageProperty Property { get; set; }
        public MessagePropertyComparisonType ComparisonType { get; set; }
        public bool CaseSensitive { get; set; }
        public string ComparisonValue { get; set; }

        internal bool Matches(SmsMessage msg)
        {
            // Sender is the only property there is: the sender's address.
            string value = msg.From == null ? string.Empty : msg.From.Address;
            string wanted = ComparisonValue ?? string.Empty;
            StringComparison how = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (ComparisonType == MessagePropertyComparisonType.Contains)
                return value.IndexOf(wanted, how) >= 0;
            return string.Equals(value, wanted, how);
        }
    }

    public class MessageInterceptor : IDisposable
    {
        private static readonly List<MessageInterceptor> live = new List<MessageInterceptor>();
        private bool disposed;

        public event MessageInterceptorEventHandler MessageReceived;

        /// <summary>
        /// The interceptor listens from now until Dispose. Events are raised on the thread that
        /// delivers the message, whatever useFormThread says.
        /// </summary>
        public MessageInterceptor(InterceptionAction interceptionAction, bool useFormThread)
        {
            InterceptionAction = interceptionAction;
            lock (live)
                live.Add(this);
        }

        public InterceptionAction InterceptionAction { get; set; }

        /// <summary>
        /// With no condition every message matches.
        /// </summary>
        public MessageCondition MessageCondition { get; set; }

        public void Dispose()
        {
            lock (live)
            {
                disposed = true;
                live.Remove(this);
            }
        }

        /// <summary>
        /// Test hook for an incoming SMS: raises MessageReceived on every interceptor not yet
        /// disposed whose condition the message matches. (On the phone the message store delivers
        /// messages.) Returns true when such an interceptor's action deleted the message, so that it
        /// never reaches the inbox.
        /// </summary>
        public static bool DeliverSms(SmsMessage msg)
        {
            bool deleted = false;
            MessageInterceptor[] targets;
            lock (live)
                targets = live.ToArray();
            foreach (MessageInterceptor mi in targets)
            {
                MessageInterceptorEventHandler handler = mi.MessageReceived;
                if (mi.disposed || handler == null)
                    continue;
                if (mi.MessageCondition == null || mi.MessageCondition.Matches(msg))
                {
                    handler(mi, new MessageInterceptorEventArgs(msg));
                    deleted |= mi.InterceptionAction == InterceptionAction.NotifyAndDelete;
                }
            }
            return deleted;
        }
    }
}
