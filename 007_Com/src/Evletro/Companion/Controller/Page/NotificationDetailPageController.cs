/*
 * Page controller for a notification detail page whose lifecycle methods all do nothing.
 */
using Com.Evletro.Common.Page;

namespace Evletro.Companion.Controller.Page
{
    public class NotificationDetailPageController : PageController
    {
        public NotificationDetailPageController()
        {
        }

        public override void Pause()
        {}

        public override void Resume()
        {}

        public override void TearDown()
        {}
    }
}
