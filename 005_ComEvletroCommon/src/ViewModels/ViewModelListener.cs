/*
 * Declares a callback told which view model triggered which command.
 */
using Com.Evletro.Common.Commands;

namespace Com.Evletro.Common.ViewModels
{
    public interface ViewModelListener
    {
        void OnCommandTriggered(ViewModel source, EvletroCommand cmd);
    }
}
