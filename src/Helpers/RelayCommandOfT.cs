/*
 * The typed counterpart of RelayCommand. The command parameter is cast to T before it is passed to
 * the predicate and to the action, and the enabled state is cached and announced in the same way.
 */
using System;
using System.Windows.Input;

namespace NordaVio.Mobile.Helpers
{
    public class RelayCommand<T> : ICommand
    {
        readonly Func<T, bool> canExecute;
        readonly Action<T> handler;
        /// <summary>
        /// Starts as true, so before the first query the command reports itself enabled even when
        /// it has a predicate.
        /// </summary>
        bool isEnabled = true;

        public RelayCommand(Action<T> handler, Func<T, bool> canExecute = null)
        {
            this.handler = handler;
            this.canExecute = canExecute;

            if (canExecute == null)
            {
                isEnabled = true;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            if (canExecute != null)
            {
                // The cast requires the parameter to be a T, or null when T is a reference type.
                IsEnabled = canExecute((T)parameter);
            }

            return IsEnabled;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Uses the same cast as CanExecute, so the parameter rules are the same.
        /// </summary>
        public void Execute(object parameter)
        {
            handler((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
