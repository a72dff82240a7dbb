/*
 * Bridges a view's event to an ICommand: on attach, reflection finds the event by name and
 * subscribes a delegate built over OnEvent; on detach, the same delegate is removed and both
 * fields are cleared.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Com.Evletro.Common.Behaviours
{
    /// <summary>
    /// Runs a command when the view raises the named event (e.g. "ItemTapped"). The command gets
    /// the event arguments, or what EventArgsConverter makes of them; it is not run when it
    /// cannot execute with them.
    /// </summary>
    public class EventToCommandBehaviour : Behavior<View>
    {
        /// <summary>
        /// Kept so that OnDetachingFrom removes the exact delegate that was added.
        /// </summary>
        private Delegate _handler;
        private EventInfo _eventInfo;

        public string EventName { get; set; }

        public ICommand Command { get; set; }

        public IValueConverter EventArgsConverter { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // With no EventName the behaviour is attached without a subscription, and detaching
            // then removes nothing.
            if (string.IsNullOrEmpty(EventName))
            {
                return;
            }
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
            {
                // A misspelt event name fails at attach time instead of never firing.
                throw new ArgumentException("EventToCommandBehaviour: no event '" + EventName + "' on " + bindable.GetType().Name);
            }
            MethodInfo method = typeof(EventToCommandBehaviour).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // Binding OnEvent to the event's own handler type works because OnEvent takes object
            // for both the sender and the arguments.
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            if (_eventInfo != null && _handler != null)
            {
                _eventInfo.RemoveEventHandler(bindable, _handler);
            }
            _handler = null;
            _eventInfo = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
            {
                return;
            }
            object parameter = EventArgsConverter != null
                ? EventArgsConverter.Convert(eventArgs, typeof(object), null, null)
                : eventArgs;
            // With a converter such as ItemTappedEventArgsConverter, CanExecute and Execute get
            // the tapped item rather than the event arguments.
            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
