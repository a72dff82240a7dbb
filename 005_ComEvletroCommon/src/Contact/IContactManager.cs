/*
 * Declares a lookup that returns a list of Odv contact addresses matching a filter string.
 */
using Com.Evletro.Common.Efa.Basic;
using System.Collections.Generic;

namespace Com.Evletro.Common.Contact
{
    public interface IContactManager
    {
        List<Odv> GetMatchingContactAddresses(string filter);
    }
}
