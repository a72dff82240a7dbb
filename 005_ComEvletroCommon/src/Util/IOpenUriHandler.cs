/*
 * Declares checking whether a URI can be opened and opening it, both with optional arguments.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
    public interface IOpenUriHandler
    {
        bool CanOpenUri(Uri uri, Dictionary<string, object> args = null);
        bool OpenUri(Uri uri, Dictionary<string, object> args = null);
    }
}
