
/*
 * Empty class with only a parameterless constructor and no members.
 */
namespace Com.Evletro.Common
{
    public class Common
    {
        public Common()
        {

        }
    }
}
