/*
 * Holds the error categories of mode sharing operations with explicit numbers from Unknown = 0 to
 * User_Invalid = 8, so each name keeps its value if members are reordered or added.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.ModeSharing
{
    public class ModeSharingUtils
    {

        public enum ModeSharingError
        {
            Unknown = 0,
            NoNetwork = 1,
            Parser = 2,
            Server_Not_Available = 3,
            Token_Invalid_Grant = 4,
            Token_Information_Not_Complete = 5,
            Vehicle_Does_Not_Exist = 6,
            BikeTypeRestriction = 7,
            User_Invalid = 8
        }
    }

}
