// Stand-in for the host's Prism 4 library (commands and the event aggregator), which no package
// registry serves: a small working replacement. Publish calls every subscriber of the event.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        /// <summary>
        /// No null check here, unlike Prism, which throws ArgumentNullException for a null
        /// delegate.
        /// </summary>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            EventBase found;
            if (!_events.TryGetValue(typeof(TEvent), out found))
            {
                found = new TEvent();
                _events.Add(typeof(TEvent), found);
            }
            return (TEvent)found;
        }
    }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            // Held strongly, unlike Prism's default subscription, which keeps only a weak
            // reference to the subscriber.
            _subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            // A copy, so that a subscriber may publish or subscribe while it is called.
            foreach (Action<TPayload> subscriber in _subscribers.ToArray())
            {
                subscriber(payload);
            }
        }
    }
}
