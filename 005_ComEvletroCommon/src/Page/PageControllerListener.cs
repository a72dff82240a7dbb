/*
 * Declares a callback told which page controller triggered which command.
 */
using Com.Evletro.Common.Commands;

namespace Com.Evletro.Common.Page
{
    public interface PageControllerListener
    {
        void OnCommandTriggered(PageController source, EvletroCommand cmd);
    }
}
