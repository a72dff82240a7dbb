/*
 * Abstract base for mapping a URI string to a target type plus a parameter string; subclasses
 * supply the protocol, the mapping and the target type.
 */
using System;

namespace Com.Evletro.Common.Util
{
    public abstract class EvletroUriMapper
    {
        public class UriMapperTarget
        {
            public Type targetType;
            public String parameterString;
        }

        protected abstract String GetProtocol();

        public abstract UriMapperTarget MapUri(String uriString);

        protected abstract Type GetTargetType();
    }
}
