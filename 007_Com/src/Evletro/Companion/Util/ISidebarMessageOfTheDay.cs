namespace Evletro.Companion.Util
{
    /// <summary>
    /// Sidebar message of the day.
    /// </summary>
    public interface ISidebarMessageOfTheDay
    {
        /// <summary>
        /// Initializes the sidebar message of the day.
        /// </summary>
        /// <param name="sidebarMenuEntry">Sidebar menu entry.</param>
        void InitSidebarMessageOfTheDay(string sidebarMenuEntry);
    }
}
