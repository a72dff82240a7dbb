/*
 * Keeps one process-wide manager that callers register through Init and read through Instance,
 * which throws ArgumentNullException when nothing has been registered yet.
 */
namespace Com.Evletro.Companion.Droid.CloudMessaging
{
    public class FirebaseCloudMessagingManager
    {
        private static FirebaseCloudMessagingManager _instance;
        public static FirebaseCloudMessagingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new System.ArgumentNullException("_instance", "No CloudMessagingManager has been set!");
                }

                return _instance;
            }
        }

        public FirebaseCloudMessagingManager() { }

        /// <summary>
        /// Overwrites any earlier instance without checks; passing null makes later reads of
        /// Instance throw again.
        /// </summary>
        public static void Init(FirebaseCloudMessagingManager instance)
        {
            _instance = instance;
        }
    }
}
