using System.ComponentModel;

namespace ElriBex
{
    /// <summary>
    /// Base of the Zaltefen objects: notifies bindings when a property changes.
    /// </summary>
    public class ZaltefenBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pass the exact property name, since bindings match on it. With no subscribers nothing is
        /// raised.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
