/*
 * Wraps an asynchronous action as a command that stays disabled while its last promise is pending.
 * Execute stores the returned promise and raises CanExecuteChanged, and the promise's completion
 * raises it again. A coroutine clears a promise still pending after timeout_seconds so the command
 * can run again.
 */
using System;
using System.Collections;
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;

namespace GameClient
{
    internal class PromiseCommand : ICommand
    {
        static readonly int timeout_seconds = 3;

        readonly Func<object, IPromise> execute;
        readonly Predicate<object> canExecute;
        IPromise promise;

        public PromiseCommand(Func<object, IPromise> execute) : this(execute, null) { }

        public PromiseCommand(Func<object, IPromise> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object args)
        {
            // True only when the optional predicate passes and there is either no promise or one
            // that has completed.
            return (canExecute == null || canExecute(args)) && (promise == null || promise.IsCompleted);
        }

        public event EventHandler<EventArgs> CanExecuteChanged;

        /// <summary>
        /// Runs regardless of CanExecute; a promise that has already completed on return needs no
        /// timeout and no completion hook.
        /// </summary>
        public void Execute(object args)
        {
            promise = execute(args);
            OnCanExecuteChanged(EventArgs.Empty);
            if (!promise.IsCompleted)
            {
                // The coroutine runs on the shared host because this class is not a MonoBehaviour.
                MonoBehaviourHost.Instance.StartCoroutine(TimeOutCoroutine());
                promise.Always(ex => OnCanExecuteChanged(EventArgs.Empty));
            }
        }

        /// <summary>
        /// Lets callers force CanExecute to be queried again, for example after the predicate's
        /// inputs change.
        /// </summary>
        public void Update()
        {
            OnCanExecuteChanged(EventArgs.Empty);
        }

        protected virtual void OnCanExecuteChanged(EventArgs args)
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, args);
            }
        }

        private IEnumerator TimeOutCoroutine()
        {
            IPromise oldPromise = promise;
            yield return new WaitForSeconds(timeout_seconds);
            if (promise == null)
            {
                yield break;
            }
            // Does nothing if a newer Execute replaced the promise or the promise finished;
            // otherwise dropping it re-enables the command.
            if (promise == oldPromise && !promise.IsCompleted)
            {
                promise = null;
                OnCanExecuteChanged(EventArgs.Empty);
            }

            yield break;
        }
    }
}
