/*
 * A callback for when parsing starts and for each object the parser hands over.
 */
using System;

namespace Com.Evletro.Common.Efa.Http
{
    public interface IEFAResponseListener
    {
        void OnNewObjectParsed(AbstractEFAResponseHandler parser, Object newObject);
        void OnParsingStarting();
    }
}
