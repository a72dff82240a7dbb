using System;

namespace Evletro.Companion.EvletroProfile
{
    /// <summary>
    /// Serialized whole to JSON by EvletroProfileManager, so every public property ends up in app
    /// settings.
    /// </summary>
    public class EvletroProfile
    {
        public AccessToken AccessToken { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String Email { get; set; }



        public EvletroPersonalData PersonalData { get; set; }



        public EvletroProfile()
        {
        }





    }
}
