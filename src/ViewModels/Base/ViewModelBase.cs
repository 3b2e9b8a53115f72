/*
 * Base for view models. It raises PropertyChanged for Title and IsBusy, gives each instance its
 * own NavigationService, and offers an InitializeAsync that does nothing unless overridden.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NordaVio.Mobile.Services;

namespace NordaVio.Mobile.ViewModels.Base
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private string title = string.Empty;
        private bool isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        protected NavigationService NavigationService { get; } = new NavigationService();

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public virtual Task InitializeAsync(object navigationData)
        {
            // A completed task lets navigation await every view model the same way, even when
            // there is no setup.
            return Task.FromResult(false);
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda body must be a direct property or field access such as () => Title, or
            // this cast throws InvalidCastException.
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
