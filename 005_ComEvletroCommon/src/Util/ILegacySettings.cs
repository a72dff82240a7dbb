/*
 * Declares converting settings that are kept in a legacy format.
 */
namespace Com.Evletro.Common.Util
{
    public interface ILegacySettings
    {
        void ConvertLegacySettings();
    }
}
