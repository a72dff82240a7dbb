/*
 * Declares reading and deleting history kept in a legacy format. This covers last lines, odvs and
 * connections; favourite odvs, connections and disruption lines; and personal area odvs paired
 * with string keys. Each Get method has a matching Delete method for the same kind.
 */
using Com.Evletro.Common.Profile;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
    public interface ILegacyHistory
    {
        List<FavouriteLine> GetLegacyLastLines();
        List<FavouriteOdv> GetLegacyLastOdvs();
        List<FavouriteOdv> GetLegacyFavouriteOdvs();
        List<FavouriteConnection> GetLegacyLastConnections();
        List<FavouriteConnection> GetLegacyFavouriteConnections();
        List<KeyValuePair<string, FavouriteOdv>> GetLegacyPersonalAreaOdvs();
        List<FavouriteLine> GetLegacyFavouriteDisruptionLines();


        void DeleteLegacyLastLines();
        void DeleteLegacyLastOdvs();
        void DeleteLegacyFavouriteOdvs();
        void DeleteLegacyLastConnections();
        void DeleteLegacyFavouriteConnections();
        void DeleteLegacyPersonalAreaOdvs();
        void DeleteLegacyFavouriteDisruptionLines();
    }
}
