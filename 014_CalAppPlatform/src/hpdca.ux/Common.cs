namespace hpdca.ux.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    /// <summary>
    /// Marks a class as a message sent through the EventAggregator.
    /// </summary>
    public interface IMessage
    {
    }

    /// <summary>
    /// Implemented by a subscriber for each message type it receives.
    /// </summary>
    public interface IHandleEvent<T>
    {
        void Handle(T message);
    }

    /// <summary>
    /// Process-wide publish/subscribe hub: Publish hands a message to every subscriber that
    /// implements IHandleEvent for the message's type, in subscription order, on the publishing thread.
    /// </summary>
    public class EventAggregator
    {
        private static readonly EventAggregator instance = new EventAggregator();
        private readonly List<object> subscribers = new List<object>();

        public static EventAggregator Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Subscribing the same object twice keeps one subscription.
        /// </summary>
        public void Subscribe(object subscriber)
        {
            lock (subscribers)
            {
                if (!subscribers.Contains(subscriber))
                {
                    subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (subscribers)
            {
                subscribers.Remove(subscriber);
            }
        }

        /// <summary>
        /// Handlers run outside the lock, so a handler may subscribe or unsubscribe.
        /// </summary>
        public void Publish<T>(T message)
        {
            List<IHandleEvent<T>> handlers = new List<IHandleEvent<T>>();
            lock (subscribers)
            {
                foreach (object subscriber in subscribers)
                {
                    IHandleEvent<T> handler = subscriber as IHandleEvent<T>;
                    if (handler != null)
                    {
                        handlers.Add(handler);
                    }
                }
            }
            foreach (IHandleEvent<T> handler in handlers)
            {
                handler.Handle(message);
            }
        }
    }

    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores a new value and, only when it differs, raises PropertyChanged for the calling
        /// property (and alsoChanged when given) and then runs onChanged with the new value.
        /// </summary>
        protected bool UpdateProperty<T>(ref T field, T value, Action<T> onChanged = null, string alsoChanged = null, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            if (alsoChanged != null)
            {
                OnPropertyChanged(alsoChanged);
            }
            if (onChanged != null)
            {
                onChanged(value);
            }
            return true;
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            execute(Cast(parameter));
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
        {
        }
    }
}
