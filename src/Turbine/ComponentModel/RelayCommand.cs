/*
 * Turns an execute action and an optional predicate on object arguments into a command; arguments
 * pass through unchanged. The constructor rejects a null action, a null predicate means always
 * executable, and Update raises CanExecuteChanged so listeners evaluate CanExecute again.
 */
using System;

namespace Turbine.ComponentModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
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
            // Without a predicate every argument, null included, is accepted.
            return null == canExecute || canExecute(args);
        }
        
        public event EventHandler<EventArgs> CanExecuteChanged;

        public void Execute(object args)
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
