/*
 * Tracks one batch of asynchronous server requests and reports when all of them have finished. A
 * caller attaches a handler to a kind's AsyncCallback event and passes the matching GetXCallback
 * delegate as that request's completion callback. When a request completes, its handler runs the
 * attached callback, tells that kind's Completed listeners true or false, and counts Counter down.
 * Counter must be set to the number of requests before any of them completes, because
 * UpdateCompleted fires once, when the count reaches zero. Failures clear success and add to
 * ErrorMessage, and setting m_cancel makes the next completion abort the whole batch.
 */
using System;

namespace SoldeRia.SecurityShield
{
    public class UpdateResult : IDisposable
    {
        bool m_disposed = false;

        public string ErrorMessage = string.Empty;
        public bool success = true;

        /// <summary>
        /// Guards m_counter for the Counter setter and for CountDown.
        /// </summary>
        object counterLock = new object();

        public UpdateResult()
        {
        }

        public void Dispose()
        {
            // call the true dispose method
            Dispose(true);

            // supress the finalization method to prevent
            // the destructor from being called
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the object as disposed; no resources are released. Calls after the first
        /// return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                // If you need thread safety, use a lock around these 
                // checks, and remember that finalizers are 
                // called on a separate thread.
                return;
            }
            else
            {
                m_disposed = true;
            }
        }

        public Shared.UpdateResultCompleteDelegate d_Completed
        {
            get { return m_Completed; }
            set { m_Completed = value; }
        }

        Shared.UpdateResultCompleteDelegate m_Completed;

        public event Shared.SuccessDelegate UpdateProfileCompleted
        {
            add { m_UpdateProfileCompleted += value; }
            remove { m_UpdateProfileCompleted -= value; }
        }

        public event Shared.SuccessDelegate VirusGuardDefinitionCompleted
        {
            add { m_VirusGuardDefinitionCompleted += value; }
            remove { m_VirusGuardDefinitionCompleted -= value; }
        }

        public event Shared.SuccessDelegate FirewallRulesCompleted
        {
            add { m_FirewallRulesCompleted += value; }
            remove { m_FirewallRulesCompleted -= value; }
        }

        public event Shared.SuccessDelegate SystemSettingsCompleted
        {
            add { m_SystemSettingsCompleted += value; }
            remove { m_SystemSettingsCompleted -= value; }
        }

        public event Shared.SuccessDelegate PointGuardRulesCompleted
        {
            add { m_PointGuardRulesCompleted += value; }
            remove { m_PointGuardRulesCompleted -= value; }
        }

        public event Shared.UpdateResultCompleteDelegate UpdateCompleted
        {
            add { m_UpdateCompleted += value; }
            remove { m_UpdateCompleted -= value; }
        }

        public event AsyncCallback UpdateProfileCallback
        {
            add { m_UpdateProfileCallback += value; }
            remove { m_UpdateProfileCallback -= value; }
        }

        public event AsyncCallback VirusGuardDefinitionCallback
        {
            add { m_VirusGuardDefinitionCallback += value; }
            remove { m_VirusGuardDefinitionCallback -= value; }
        }

        public event AsyncCallback FirewallRulesCallback
        {
            add { m_FirewallRulesCallback += value; }
            remove { m_FirewallRulesCallback -= value; }
        }

        public event AsyncCallback SystemSettingsCallback
        {
            add { m_SystemSettingsCallback += value; }
            remove { m_SystemSettingsCallback -= value; }
        }

        public event AsyncCallback PointGuardRulesCallback
        {
            add { m_PointGuardRulesCallback += value; }
            remove { m_PointGuardRulesCallback -= value; }
        }

        public event AsyncCallback UpdateAllSettingsCallback
        {
            add { m_UpdateAllSettingsCallback += value; }
            remove { m_UpdateAllSettingsCallback -= value; }
        }

        public event SoapErrorHandler SOAPError
        {
            add { m_SoapError += value; }
            remove { m_SoapError -= value; }
        }

        protected void OnSOAPError(SOAPErrorArgs e)
        {
            if (m_SoapError != null)
            {
                m_SoapError(this, e);
            }
        }

        /// <summary>
        /// Store whether the UI through the UpdateOperator has requested a cancellation
        /// </summary>
        public bool m_cancel = false;

        /// <summary>
        /// Is there an update that is currently in process
        /// </summary>
        public bool m_inProgress = false;

        /// <summary>
        /// A numeric value which can be used to paralell connections
        /// </summary>
        private int m_counter = 0;
        /// <summary>
        /// The setter writes under counterLock, but the getter reads without it. Set this to the
        /// number of outstanding requests before starting them.
        /// </summary>
        public int Counter
        {
            get
            {
                return m_counter;
            }
            set
            {
                lock (counterLock)
                {
                    m_counter = value;
                }
            }
        }

        Shared.SuccessDelegate m_UpdateProfileCompleted;
        Shared.SuccessDelegate m_VirusGuardDefinitionCompleted;
        Shared.SuccessDelegate m_FirewallRulesCompleted;
        Shared.SuccessDelegate m_SystemSettingsCompleted;
        Shared.SuccessDelegate m_PointGuardRulesCompleted;
        Shared.UpdateResultCompleteDelegate m_UpdateCompleted;

        AsyncCallback m_UpdateProfileCallback;
        AsyncCallback m_VirusGuardDefinitionCallback;
        AsyncCallback m_FirewallRulesCallback;
        AsyncCallback m_SystemSettingsCallback;
        AsyncCallback m_PointGuardRulesCallback;
        AsyncCallback m_UpdateAllSettingsCallback;
        SoapErrorHandler m_SoapError;

        /// <summary>
        /// VirusGuardDefinitionCallback must have a handler attached before this runs. With none
        /// attached, invoking it throws, and the request is recorded as failed.
        /// </summary>
        public void VirusGuardDefinitionResultCompleted(System.IAsyncResult result)
        {
            if (m_cancel)
            {
                UpdateCanceled();
                return;
            }

            try
            {
                m_VirusGuardDefinitionCallback(result);
                if (m_VirusGuardDefinitionCompleted != null)
                {
                    m_VirusGuardDefinitionCompleted(true);
                }
            }
            catch (Exception ex)
            {
                success = false;
                ErrorMessage += ex.Message + "\r\n";
                // When the collected text contains either marker phrase, the whole ErrorMessage,
                // including messages from earlier requests, is replaced by the exception's full
                // type name.
                if (ErrorMessage.IndexOf("Could not find resource assembly") != -1 || ErrorMessage.IndexOf("optional resource assembly") != -1)
                {
                    ErrorMessage = ex.GetType().ToString();
                }
                if (m_VirusGuardDefinitionCompleted != null)
                {
                    m_VirusGuardDefinitionCompleted(false);
                }
            }
            finally
            {
                CountDown();
            }
        }

        public void UpdateProfileFromServerResultCompleted(System.IAsyncResult result)
        {
            if (m_cancel)
            {
                UpdateCanceled();
                return;
            }

            // If an earlier request in the batch has already failed, the profile result is not
            // applied and listeners are told it failed. This path returns before the try block, so
            // it counts this request down itself.
            if (!success && m_UpdateProfileCompleted != null)
            {
                m_UpdateProfileCompleted(false);
                CountDown();
                return;
            }

            try
            {
                m_UpdateProfileCallback(result);
                if (m_UpdateProfileCompleted != null)
                {
                    m_UpdateProfileCompleted(true);
                }
            }
            catch (Exception ex)
            {
                success = false;
                ErrorMessage += ex.Message + "\r\n";
                if (ErrorMessage.IndexOf("Could not find resource assembly") != -1 || ErrorMessage.IndexOf("optional resource assembly") != -1)
                {
                    ErrorMessage = ex.GetType().ToString();
                }
                if (m_UpdateProfileCompleted != null)
                {
                    m_UpdateProfileCompleted(false);
                }
            }
            finally
            {
                CountDown();
            }
        }

        
        /// <summary>
        /// Follows the same steps as the definition handler, but the message is appended as is,
        /// with no replacement by the type name.
        /// </summary>
        public void FirewallRulesResultCompleted(System.IAsyncResult result)
        {
            if (m_cancel)
            {
                UpdateCanceled();
                return;
            }

            try
            {
                m_FirewallRulesCallback(result);
                if (m_FirewallRulesCompleted != null)
                {
                    m_FirewallRulesCompleted(true);
                }
            }
            catch (Exception ex)
            {
                success = false;
                ErrorMessage += ex.Message + "\r\n";
                if (m_FirewallRulesCompleted != null)
                {
                    m_FirewallRulesCompleted(false);
                }
            }
            finally
            {
                CountDown();
            }
        }

        public void SystemSettingsResultCompleted(System.IAsyncResult result)
        {
            if (m_cancel)
            {
                UpdateCanceled();
                return;
            }

            try
            {
                m_SystemSettingsCallback(result);
                if (m_SystemSettingsCompleted != null)
                {
                    m_SystemSettingsCompleted(true);
                }
            }
            catch (Exception ex)
            {
                success = false;
                ErrorMessage += ex.Message + "\r\n";
                if (m_SystemSettingsCompleted != null)
                {
                    m_SystemSettingsCompleted(false);
                }
            }
            finally
            {
                CountDown();
            }
        }

        public void PointGuardRulesResultCompleted(System.IAsyncResult result)
        {
            if (m_cancel)
            {
                UpdateCanceled();
                return;
            }

            try
            {
               m_PointGuardRulesCallback(result);
                if (m_PointGuardRulesCompleted != null)
                {
                    m_PointGuardRulesCompleted(true);
                }
            }
            catch (Exception ex)
            {
                success = false;
                ErrorMessage += ex.Message + "\r\n";
                if (m_PointGuardRulesCompleted != null)
                {
                    m_PointGuardRulesCompleted(false);
                }
            }
            finally
            {
                CountDown();
            }
        }

        /// <summary>
        /// Runs only the UpdateAllSettings callback. No per-kind Completed listener exists for it,
        /// so success or failure shows only in success and ErrorMessage.
        /// </summary>
        public void UpdateAllSettingsResultCompleted(System.IAsyncResult result)
        {
            if (m_cancel)
            {
                UpdateCanceled();
                return;
            }

            try
            {
                m_UpdateAllSettingsCallback(result);
            }
            catch (Exception ex)
            {
                success = false;
                ErrorMessage += ex.Message + "\r\n";
                if (ErrorMessage.IndexOf("Could not find resource assembly") != -1 || ErrorMessage.IndexOf("optional resource assembly") != -1)
                {
                    ErrorMessage = ex.GetType().ToString();
                }
            }
            finally
            {
                CountDown();
            }
        }


        /// <summary>
        /// Decrements only while the counter is at least 1, so extra calls after the batch finishes
        /// never drive it negative or raise UpdateCompleted twice from zero. The count is checked
        /// again, lowered and tested for 0 under the lock, so only one call sees it reach 0.
        /// </summary>
        private void CountDown()
        {
            if (m_counter >= 1)
            {
                bool reachedZero = false;
                lock (counterLock)
                {
                    if (m_counter >= 1)
                    {
                        m_counter--;
                        reachedZero = (m_counter == 0);
                    }
                }

                if (m_UpdateCompleted != null && reachedZero)
                {
                    m_UpdateCompleted(this);
                }
            }
        }

        /// <summary>
        /// Marks the batch as failed with a default message and drains the counter.
        /// </summary>
        public void AbortAll()
        {
            AbortAll("The connection was cancelled.");
        }

        /// <summary>
        /// Calls CountDown until the counter is 0, so UpdateCompleted fires once, on the last
        /// decrement. For example, with Counter at 3, three calls bring it to 0, and only the third
        /// raises the event. Requests that complete later find the counter at 0, so their CountDown
        /// does nothing.
        /// </summary>
        public void AbortAll(string error)
        {
            ErrorMessage = error;
            success = false;
            while (Counter > 0)
            {
                CountDown();
            }
        }

        /// <summary>
        /// Used by every handler when m_cancel is set. It bypasses the per-kind Completed listeners
        /// and overwrites ErrorMessage with the cancel text.
        /// </summary>
        private void UpdateCanceled()
        {
            AbortAll("Update Cancelled");
        }

        /// <summary>
        /// Each Get method returns a new delegate bound to this instance, so every request in the
        /// batch counts down the same shared counter.
        /// </summary>
        public AsyncCallback GetFirewallRulesCallback()
        {
            return new AsyncCallback(this.FirewallRulesResultCompleted);
        }

        public AsyncCallback GetVirusGuardCallback()
        {
            return new AsyncCallback(this.VirusGuardDefinitionResultCompleted);
        }

        public AsyncCallback GetUpdateProfileFromServerCallback()
        {
            return new AsyncCallback(this.UpdateProfileFromServerResultCompleted);
        }

        public AsyncCallback GetSystemSettingsCallback()
        {
            return new AsyncCallback(this.SystemSettingsResultCompleted);
        }

        public AsyncCallback GetPointGuardRulesCallback()
        {
            return new AsyncCallback(this.PointGuardRulesResultCompleted);
        }

        public AsyncCallback GetUpdateAllSettingsCallback()
        {
            return new AsyncCallback(this.UpdateAllSettingsResultCompleted);
        }
    }
}
