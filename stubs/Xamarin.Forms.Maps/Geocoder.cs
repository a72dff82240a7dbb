// Stand-in for Xamarin.Forms.Maps.Geocoder: it asks the platform's geocoding service, and the
// stand-in device has none (as an Android device without a geocoder backend), so no address is
// found for any position.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            return Task.FromResult(Enumerable.Empty<string>());
        }
    }
}
