/*
 * Base class that lets view models raise INotifyPropertyChanged notifications for a named property
 * when they change.
 */
using System.ComponentModel;

namespace ZwUpdateHost.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
