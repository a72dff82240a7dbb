/*
 * Wraps a season ticket for display, turning its name, price level, zones and holder into
 * localized label strings that are read from the wrapped ticket on every get. Selecting the ticket
 * through the lazily created command stores the ticket's id as the main season ticket app setting,
 * then notifies the view model listener with an item-selected command.
 */
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Ticketing
{
    /// <summary>
    /// The ViewModel for a SeasonTicket.
    /// </summary>
    public class SeasonTicketViewModel : ViewModel
    {
        /// <summary>
        /// TicketSelectedCommand
        /// </summary>
        protected Command _ticketSelectedCommand;

        /// <summary>
        /// Gets or sets the SeasonTicket.
        /// </summary>
        public SeasonTicket SeasonTicket { get;  set; }

        public string TicketName
        {
            get { return SeasonTicket.Name; }
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>       
        /// <param name="seasonTicket">The seasonTicket that will be represented by <see cref="SeasonTicketViewModel"/></param>
        public SeasonTicketViewModel(SeasonTicket seasonTicket)
        {
           this.SeasonTicket = seasonTicket;
        }

        public string MatchingName
        {
            get { return SeasonTicket.MatchingName; }
        }

        public string PriceLevel
        {
            get { return I18n.Get("Pricelevel") + ": " + SeasonTicket.PriceLevel; }
        }

        public string Zones
        {
            get
            {
                // Zones are joined after the label, so zones "1" and "2" give the label, ": ",
                // then "1, 2". An empty list leaves only the label and ": ".
                string s = I18n.Get("Ticket_Zones") + ": ";
                foreach (string zone in SeasonTicket.Zones)
                {
                    s += zone;
                    // The separator is skipped when the zone's value equals the last zone's value,
                    // which means no trailing comma follows the final entry.
                    if (!SeasonTicket.Zones[SeasonTicket.Zones.Count - 1].Equals(zone))
                    {
                        s += ", ";
                    }
                }
                return s;
            }
        }

        public string User
        {
            get { return I18n.Get("User") + ": " + this.SeasonTicket.PersonalInformation.FirstName + " " + this.SeasonTicket.PersonalInformation.LastName; }
        }

        public virtual ICommand TicketSelectedCommand
        {
            get
            {
                // The command is built on the first get and the same instance is returned
                // afterwards.
                if (this._ticketSelectedCommand == null)
                {
                    this._ticketSelectedCommand = new Command(() => this.HandleTicketSelectedClick());
                }

                return this._ticketSelectedCommand;
            }
        }

        protected virtual void HandleTicketSelectedClick()
        {
            
            // The setting is stored before the listener is notified, so a listener reacting to the
            // selection already sees the new main ticket id.
            ProfileManager.Instance.AddAppSetting("MainSeasonTicket", SeasonTicket.Id);
            EvletroCommand ticketCommand = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
            this.ViewModelListener.OnCommandTriggered(this, ticketCommand);
        }
    }
}
