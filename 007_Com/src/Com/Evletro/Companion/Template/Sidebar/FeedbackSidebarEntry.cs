/*
 * Sidebar menu entry opening FeedbackPage under the FEEDBACK key, with null passed for both
 * remaining base constructor arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class FeedbackSidebarEntry : SidebarMenuEntry
    {
        public FeedbackSidebarEntry() : base(SidebarMenuEntry.FEEDBACK, typeof(Com.Evletro.Companion.Template.Page.FeedbackPage),
        null,
        
        null)
        {

        }   
    }
}
