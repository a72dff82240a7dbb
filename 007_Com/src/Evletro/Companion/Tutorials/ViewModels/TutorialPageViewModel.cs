/*
 * Builds one TutorialViewModel per tutorial and acts as the listener for all of them, turning
 * their MOVEUP and MOVEDOWN commands into changes of CurrentPosition. Each child gets its
 * zero-based index, the total count, and title and body text passed through I18n.Get. A command is
 * first forwarded to this model's own ViewModelListener. Only then is the position moved, and a
 * CurrentPosition notification is raised only if the new value stays between 0 and Count - 1.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Evletro.Companion.Tutorials.ViewModels
{
    public class TutorialPageViewModel : ViewModel, ViewModelListener
    {
        public List<TutorialViewModel> Tutorials { get; private set; }
        public int NumberOfItems
        {
            get
            {
                if(Tutorials == null)
                {
                    return 0;
                }
                return Tutorials.Count;
            }
        }

        public int CurrentPosition { get; set; }

        /// <summary>
        /// A null list throws at tutorials.Count. An empty list leaves Tutorials empty, so
        /// NumberOfItems is 0.
        /// </summary>
        public TutorialPageViewModel(List<Tutorial> tutorials)
        {
            Tutorials = new List<TutorialViewModel>();
            for (int i = 0; i < tutorials.Count; i++)
            {
                Tutorial tutorial = tutorials[i];
                // Setting the listener to this is what routes each child's arrow taps back into
                // OnCommandTriggered below.
                Tutorials.Add(new TutorialViewModel(i, tutorials.Count,
                    I18n.Get(tutorial.Title, null), I18n.Get(tutorial.BodyText, null), tutorial.BackgroundImage,
                    tutorial.FeatureImage, tutorial.ForegroundColorStyle)
                { ViewModelListener = this });
            }
        }
        
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            // This forwarding happens for every command, even when the move below turns out to be
            // out of range.
            ViewModelListener?.OnCommandTriggered(this, cmd);

            // Example with 3 tutorials at position 2: MOVEUP computes 3, which is not below Count.
            // The position stays 2 and no notification is raised.
            if (cmd.CommandAction.Equals(EvletroCommandAction.MOVEUP))
            {
                int newPosition = CurrentPosition + 1;
                if( newPosition < Tutorials.Count)
                {
                    CurrentPosition = newPosition;
                    OnPropertyChanged("CurrentPosition");
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MOVEDOWN))
            {
                // MOVEDOWN at position 0 computes -1, so the position stays 0.
                int newPosition = CurrentPosition - 1;
                if (newPosition >= 0)
                {
                    CurrentPosition = newPosition;
                    OnPropertyChanged("CurrentPosition");
                }
            }
        }
    }
}
