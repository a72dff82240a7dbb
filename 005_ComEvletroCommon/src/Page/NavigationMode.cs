/*
 * Tells whether a page is reached by going back or is opened new.
 */
namespace Com.Evletro.Common.Page
{
    public enum NavigationMode
    {
        Back,
        New
    }
}
