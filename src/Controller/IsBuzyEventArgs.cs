/*
 * Event arguments carrying a ResponseBuzzy state, which starts as a new instance rather than null.
 */
using System;
using FileCopier.Data.Requests;

namespace FileCopier.Controller
{
    public class IsBuzyEventArgs : EventArgs
    {
        private ResponseBuzzy state = new ResponseBuzzy();
        public ResponseBuzzy State 
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
    }
}
