using System;
using Com.Evletro.Common.EventArguments;

namespace Com.Evletro.Common.Util.Location.Providers
{
    /// <summary>
    /// The platform's own location service (GPS and network), implemented by the platform part.
    /// </summary>
    public interface IOfficialLocationProvider : IEvletroLocationProvider
    {
    }
}
