/*
 * Runs LinesPageController against the PlannerServer fixture and waits for each answer through its
 * own signal: a line search ends with the listener's UPDATESEARCH command, a line-stop request
 * with a HideProgressView message sent by the controller.
 */
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.ViewModels.Lines;
using Tests.Servers;
using Xamarin.Forms;
using Xunit;

namespace Tests.Companion
{
    /// <summary>
    /// The lines page's search: the controller asks the journey planner (the server stand-in) and
    /// turns each line it answers with into a row of the result list. Shares the stand-in's
    /// collection, so the two never change the data folder or planner address under each other.
    /// </summary>
    [Collection("Planner server")]
    public class LinesSearchTests : IClassFixture<PlannerServer>
    {
        /// <summary>
        /// Completes Updated at the first UPDATESEARCH command; TrySetResult makes repeat commands
        /// harmless, and asynchronous continuations keep the waiting test from running on the
        /// controller's calling thread.
        /// </summary>
        class Listener : PageControllerListener
        {
            public readonly TaskCompletionSource<bool> Updated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public void OnCommandTriggered(PageController source, EvletroCommand cmd)
            {
                if (cmd.CommandAction == EvletroCommandAction.UPDATESEARCH) Updated.TrySetResult(true);
            }
        }

        [Fact]
        public void SearchedLineComesBackAsSearchRowsForBothDirections()
        {
            var listener = new Listener();
            var controller = new LinesPageController(listener);

            controller.RequestLines("62");

            // Waits up to 30 s; false means the controller never reported the search.
            Assert.True(listener.Updated.Task.Wait(30000), "no answer");
            var rows = controller.GetSearchLines();
            Assert.Equal(2, rows.Count);
            Assert.All(rows, row => Assert.Equal("62", row.LineNumber));
            Assert.All(rows, row => Assert.Equal(FavouriteLineViewModel.TEMPLATESEARCH, row.TemplateMode));
            Assert.Equal(2, rows.Select(row => row.LineDescription).Distinct().Count());
        }

        [Fact]
        public void LineStopAnswerEndsTheWaitView()
        {
            var controller = new LinesPageController(new Listener());
            var hidden = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only a HideProgressView sent by this controller counts, so messages from other
            // senders in the process do not end the wait.
            MessagingCenter.Subscribe<object>(this, "HideProgressView", sender => { if (sender == controller) hidden.TrySetResult(true); });
            try
            {
                controller.CreateLineStopRequest(new Line { EfaLineID = "ebz:11001:_:H:j25" });

                Assert.True(hidden.Task.Wait(30000), "the wait view stays");
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving the test even when the
                // wait assertion fails.
                MessagingCenter.Unsubscribe<object>(this, "HideProgressView");
            }
        }
    }
}
