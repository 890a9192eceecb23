/*
 * Setters store their value through SetProperty, which takes the property name from
 * CallerMemberName and calls OnPropertyChanged. When there are no subscribers, OnPropertyChanged
 * does nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelreRa.ViewModels
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged when a property really changes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // This uses default equality, so setting IsBusy to true twice raises one event, and
            // the second call returns false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            // The value is stored before the event, so handlers read the new value.
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
