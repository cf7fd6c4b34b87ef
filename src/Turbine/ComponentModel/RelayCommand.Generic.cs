/*
 * Wraps an execute action and an optional predicate as a command with a typed argument. The object
 * overloads route to the typed ones: CanExecute first tests the argument's type, while Execute
 * casts directly. Update raises CanExecuteChanged so listeners query CanExecute again.
 */
using System;

namespace Turbine.ComponentModel
{
    public class RelayCommand<T> : ICommand<T>, ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (null == execute)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object args)
        {
            // A null argument fails the is-test for any T, so CanExecute(null) returns false even
            // when no predicate was given.
            return (args is T) && CanExecute((T)args);
        }

        public bool CanExecute(T args)
        {
            return null == canExecute || canExecute(args);
        }

        public event EventHandler<EventArgs> CanExecuteChanged;

        public void Execute(object args)
        {
            // Unlike CanExecute, an argument of the wrong type throws InvalidCastException here
            // instead of yielding false.
            execute((T)args);
        }

        public void Execute(T args)
        {
            execute(args);
        }

        public void Update()
        {
            OnCanExecuteChanged(EventArgs.Empty);
        }

        protected virtual void OnCanExecuteChanged(EventArgs args)
        {
            if (null != CanExecuteChanged)
            {
                CanExecuteChanged(this, args);
            }
        }
    }
}
