using System;
using Android.Runtime;

namespace Com.Belvitia.Api.Interfaces
{
    /// <summary>
    /// Marker interface of every listener the API calls back.
    /// </summary>
    [Register("com/belvitia/api/interfaces/BraintreeListener", "", "Com.Belvitia.Api.Interfaces.IBraintreeListenerInvoker")]
    public interface IBraintreeListener : IJavaObject, IDisposable
    {
    }
}
