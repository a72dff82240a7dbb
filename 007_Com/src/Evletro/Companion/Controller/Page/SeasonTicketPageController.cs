/*
 * Page controller for season tickets that forwards view model commands to its listener and leaves
 * loading to subclasses, which CreateInstance can build through TEMPLATE_TYPE. SeasonTickets is
 * not filled by any code here.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.Controller.Page
{
    public class SeasonTicketPageController : PageController, ViewModelListener
    {
        public static Type TEMPLATE_TYPE = typeof(SeasonTicketPageController);
        public List<SeasonTicket> SeasonTickets;

        public static SeasonTicketPageController CreateInstance()
        {
            return (SeasonTicketPageController)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public SeasonTicketPageController()
        {
        }

        /// <summary>
        /// Empty hook; subclasses override it to load tickets.
        /// </summary>
        public virtual void LoadSeasonTickets()
        {
        }

        public override void Pause()
        {}
        public override void Resume()
        {}
        public override void TearDown()
        {}
        /// <summary>
        /// Commands are passed on with this controller as the source, and dropped when no listener
        /// is set.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (ControllerListener != null)
            {
                ControllerListener.OnCommandTriggered(this, cmd);
            }
        }
    }
}
