/*
 * Collects EfaMessage objects from a reply in insertion order, keeping duplicates, and reports
 * whether any message has a given code.
 */
using System.Collections.Generic;
using System.Linq;

namespace Com.Evletro.Common.Efa.Http
{
    public class MessageContainer
    {
        #region properties 

        private List<EfaMessage> _messages = new List<EfaMessage>();
        #endregion
        #region methods 
        public void AddMessage(EfaMessage message)
        {
            _messages.Add(message);
        }

        public void Clear()
        {
            _messages.Clear();
        }

        /// <summary>
        /// Matches on Code alone, whatever the module or type.
        /// </summary>
        public bool ContainsMessage(int code)
        {
            return _messages.FirstOrDefault(m => m.Code == code) != null;
        }
        #endregion
    }
}
