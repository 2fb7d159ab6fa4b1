/*
 * Keeps shared references to the message and call filter instances and routes blocked-number
 * entries to them. Constructing an instance fills both references, ClearLists clears only filters
 * already obtained, and AddNumber fetches any missing filter before adding.
 */
using System;
using System.Text;
using SoldeRia.CustomControls;
using SoldeRia.SecurityShield;

namespace SoldeRia.PG
{
    public class PGRuleControl
    {

        private const string dataVersionNumber = "1";
       
        // instances of the classes
        private static MessageFilter mf;
        private static CallFilter cf;
       
        private static Encoding encoding = Encoding.UTF8;
        public PGRuleControl()
        {
            mf = MessageFilter.GetInstance();
            cf=CallFilter.GetInstance();
        }

        /// <summary>
        /// Clears the blocked lists
        /// </summary>
        public static void ClearLists() {

            // Before any construction or AddNumber call, both references are null and nothing is
            // cleared.
            if (mf != null)
            {
                mf.ClearList();
            }
            if(cf != null) {
                cf.ClearList();
            }
        }
       
        public static bool AddNumber(NumberItem ni) {

            bool retVal = false;

            // An invalid number returns false without reaching either filter.
            if (!ni.ValidateNumber())
            {
                return false;
            }
            // verify that we have message filter
            try
            {
                if (mf==null)
                {
                    mf = MessageFilter.GetInstance();
                }
                if (ni.BlockMessage)
                {
                    mf.AddItem(ni);
                }
                // Reached even when BlockMessage is false; an exception from GetInstance or
                // AddItem skips it.
                retVal = true;
            }
            catch (Exception) { }
            // do the same with call filter
            try
            {
                if (cf==null)
                {
                    cf = CallFilter.GetInstance();
                }

                if (ni.BlockCalls) {
                    cf.AddItem(ni);
                }
                retVal = true;
            }
            catch (Exception) { }
            // True if either filter step finished without throwing, so one failing filter still
            // reports success.
            return retVal;
        }

    }
}
