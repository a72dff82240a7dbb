/*
 * Concrete page controller whose Pause hides the progress view and whose Resume and TearDown do
 * nothing.
 */
namespace Com.Evletro.Common.Page
{
    public class DefaultPageController : PageController
    {
        public override void Pause()
        {
            HidePleaseWait();
        }

        public override void Resume()
        {
        }

        public override void TearDown()
        {
        }
    }
}
