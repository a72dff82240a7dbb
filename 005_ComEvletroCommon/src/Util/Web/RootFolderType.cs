/*
 * Chooses the install folder or the local folder as root.
 */
namespace Com.Evletro.Common.Util.Web
{
    public enum RootFolderType
    {
        INSTALL_FOLDER, LOCAL_FOLDER
    }
}
