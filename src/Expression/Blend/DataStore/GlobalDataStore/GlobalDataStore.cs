/*
 * Exposes a bindable IsFlorid flag whose value is held by the GlobalDataStoreGlobalStorage
 * singleton, so every instance reads and writes one shared value. The constructor loads the XAML
 * resource when it exists, with the storage's Loading flag set while it does, then registers the
 * instance with the storage. The IsFlorid setter raises no PropertyChanged itself; the event fires
 * only through FirePropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Expression.Blend.DataStore.GlobalDataStore
{
    public class GlobalDataStore : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so that code outside the class can raise the change notification.
        /// </summary>
        public void FirePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        bool _IsFlorid;
        public GlobalDataStore()
        {
            // Any exception during loading or registration is swallowed, so construction still
            // succeeds, possibly unregistered.
            try
            {
                Uri resourceLocater = new Uri("/valvotec.sl.client;component/DataStore/GlobalDataStore/GlobalDataStore.xaml", UriKind.Relative);
                // The resource is loaded and the instance registered only when the stream is
                // found.
                if (System.Windows.Application.GetResourceStream(resourceLocater) != null)
                {
                    // Loading is true only while LoadComponent runs and is cleared before
                    // Register.
                    GlobalDataStoreGlobalStorage.Singleton.Loading = true;
                    System.Windows.Application.LoadComponent(this, resourceLocater);
                    GlobalDataStoreGlobalStorage.Singleton.Loading = false;
                    GlobalDataStoreGlobalStorage.Singleton.Register(this);
                }
            }
            catch (Exception) { }
        }

        public bool IsFlorid
        {
            get
            {
                return GlobalDataStoreGlobalStorage.Singleton.IsFlorid;
            }
            set
            {
                GlobalDataStoreGlobalStorage.Singleton.IsFlorid = value;
            }
        }
    }
}
