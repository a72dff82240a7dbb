/*
 * Names kinds of settings view, with Undefined as the zero value.
 */
namespace Com.Evletro.Common.Views.Settings
{
    public enum SettingsType
    {
        Undefined,
        Mot
    }
}
