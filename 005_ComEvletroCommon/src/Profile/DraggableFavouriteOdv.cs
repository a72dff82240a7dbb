/*
 * Pairs a favourite Odv with a settable integer Index, for code that reorders favourites.
 */
namespace Com.Evletro.Common.Profile
{
    public class DraggableFavouriteOdv
    {
        public int Index { get; set; }
        public FavouriteOdv Odv { get; }

        public DraggableFavouriteOdv(int index, FavouriteOdv odv)
        {
            Index = index;
            Odv = odv;
        }
    }
}
