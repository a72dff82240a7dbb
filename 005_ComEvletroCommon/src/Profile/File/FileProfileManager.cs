using System;

namespace Com.Evletro.Common.Profile.File
{
    public class FileProfileManager : ProfileManager
    {

        public FileProfileManager(bool createDatabase, bool loadData = true)
        {
            // Without createDatabase no helper is created here, so the properties below rely on
            // whatever _dbHelper the base class holds.
            if (createDatabase)
            {
                _dbHelper = new FileDBHelper(MAX_Favourite_ODVS, MAX_Favourite_TRIPS, MAX_LAST_ODVS, MAX_LAST_TRIPS, MAX_LAST_LINES);
                // The helper is prepared before the event is subscribed and before data is loaded,
                // so only loading can reach the forwarding handler.
                _dbHelper.PrepareDatabase();
                ((FileDBHelper)_dbHelper).DatabaseInitialized += DBHelper_DatabaseInitialized;
                // Subscribing before LoadData means a DatabaseInitialized raised while loading is
                // still forwarded to this manager's observers.
                if (loadData)
                {
                    _dbHelper.LoadData();
                }
            }
        }

        /// <summary>
        /// A DatabaseInitialized event is received from the DBHelper, the FileProfileManager instance forwards the event to
        /// all his observers.
        /// </summary>
        /// <param name="sender">The instance, which sended the event</param>
        /// <param name="e">The arguments of the event</param>
        private void DBHelper_DatabaseInitialized(object sender, EventArgs e)
        {
            DatabaseInitialized?.Invoke(sender, e);
        }

        /// <summary>
        /// An event, which is fired, if the database is initializted
        /// </summary>
        public event EventHandler DatabaseInitialized;

        /// <summary>
        /// The database saving required flag of the database helper
        /// </summary>
        public bool DBSavingRequired
        {
            get { return _dbHelper.SavingRequired; }
        }

        /// <summary>
        /// The database init flag of the database helper
        /// </summary>
        public bool IsDatabaseInitialized
        {
            // The cast assumes the helper is a FileDBHelper and throws InvalidCastException for
            // any other helper type.
            get { return ((FileDBHelper)_dbHelper).IsDBInitialized; }
        }


    }
}
