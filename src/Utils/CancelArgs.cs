/*
 * Polls subscribers for cancellation: reading Cancel invokes the FetchCancel handlers and returns
 * the last handler's answer. A handler that throws counts as cancel. So does having no handler,
 * because invoking the null delegate throws and the catch returns true.
 */
using System.Runtime.CompilerServices;


namespace FileCopier.Utils
{
    public delegate bool CancelArgsDelegate();

    public class CancelArgs
    {
        CancelArgsDelegate fetchCancel;

        public CancelArgs()
	    {
	    }

        public event CancelArgsDelegate FetchCancel
        {
            // Adding and removing handlers are serialized on the instance lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fetchCancel += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fetchCancel -= value; }
        }

        private bool FireFetchCancel()
        {
            bool returnValue =false;
            try
            {
                returnValue = fetchCancel();
            }
            catch 
            {
                returnValue = true;                
            }
            return returnValue;
        }
                                                                    
        public bool Cancel
        {
            get
            {
                return FireFetchCancel();
            }
        }
    }
}
