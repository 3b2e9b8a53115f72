/*
 * An ICommand that runs a parameterless action. Its enabled state is cached in isEnabled, and
 * listeners hear CanExecuteChanged only when that cached value flips or when a raise is requested
 * by hand.
 */
using System;
using System.Windows.Input;

namespace NordaVio.Mobile.Helpers
{
    public class RelayCommand : ICommand
    {
        readonly Func<bool> canExecute;
        readonly Action handler;
        bool isEnabled;

        public RelayCommand(Action handler, Func<bool> canExecute = null)
        {
            this.handler = handler;
            this.canExecute = canExecute;

            // When a predicate is supplied, isEnabled stays false until the first CanExecute call
            // evaluates it.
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

        /// <summary>
        /// Evaluates the predicate, if there is one, through the IsEnabled setter, so a query can
        /// itself raise CanExecuteChanged when the result differs from the cached value.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (canExecute != null)
            {
                IsEnabled = canExecute();
            }

            return IsEnabled;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            handler();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
