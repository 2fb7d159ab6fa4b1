using System;
using System.Windows.Forms;
using System.Collections;

namespace ExtensionAPI
{
    #region Delegates
    /// <summary>
    /// Used with ControlInvoker to enable an in line Invoke that passes its arguments as an array
    /// </summary>
    /// <param name="arguments">Optional arguments for the method to use</param>
    public delegate void MethodCallInvoker(object[] arguments);
    #endregion

    /// <summary>
    /// Encapsulates the Invoke method for controls.
    /// 
    /// Used for cases where a Control must be accessed from a different thread than its parent.
    /// </summary>
    public class ControlInvoker
    {
        #region Fields
        Control control; //The control to use to Invoke
        /// <summary>
        /// Calls are queued because Control.Invoke only takes an EventHandler with no room for
        /// arguments; ControlInvoke dequeues them in FIFO order.
        /// </summary>
        Queue argumentInvokeList = Queue.Synchronized(new Queue()); //Due to argumentation encapsulated in objects, the methods themselves must be dequeued in their own Queue
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Creates a new control invoker.
        /// </summary>
        /// <param name="control">The control whose thread runs the calls</param>
        public ControlInvoker(Control control)
        {
            this.control = control;
        }
        #endregion Constructors

        #region Invoke Methods
        /// <summary>
        /// Runs a method synchronously in the UI thread.
        /// </summary>
        /// <param name="invoker">A MethodCallInvoker to invoke</param>
        /// <param name="arguments">An array of objects containing the arguments to the method</param>
        public void Invoke(MethodCallInvoker invoker, params object[] arguments)
        {
            this.argumentInvokeList.Enqueue(new MethodCall(invoker, arguments));

            // Blocks until ControlInvoke has run on the control's thread, so each enqueue is
            // matched by one dequeue.
            this.control.Invoke(new EventHandler(ControlInvoke));
        }
        #endregion Invoke Methods

        #region Members
        /// <summary>
        /// Represents a MethodCallInvoker and its arguments.
        /// </summary>
        class MethodCall
        {
            /// <summary>
            /// Gets or sets the MethodCallInvoker to invoke.
            /// </summary>
            public MethodCallInvoker invoker;

            /// <summary>
            /// Gets or sets an array of arguments to the method.
            /// </summary>
            public object[] arguments;

            /// <summary>
            /// Creates a new MethodCall instance.
            /// </summary>
            /// <param name="invoker">The method to call</param>
            /// <param name="arguments">The arguments to pass</param>
            public MethodCall(MethodCallInvoker invoker, object[] arguments)
            {
                this.invoker = invoker;
                this.arguments = arguments;
            }
        }
        #endregion Members

        private void ControlInvoke(object sender, EventArgs e)
        {
            MethodCall mc = (MethodCall)this.argumentInvokeList.Dequeue();

            mc.invoker.Invoke(mc.arguments);
        }
    }
}
