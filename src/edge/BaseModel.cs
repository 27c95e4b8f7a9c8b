/*
 * Base for bindable models that raises PropertyChanged by property name. It reuses one
 * PropertyChangedEventArgs per name, kept in a dictionary that is filled on the first
 * notification, so repeated changes allocate nothing new. IsBusy is the one property it provides
 * itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace edge
{
    public class BaseModel : INotifyPropertyChanged
    {
        Dictionary<string, PropertyChangedEventArgs> changedProperties;
        public event PropertyChangedEventHandler PropertyChanged;

        bool isBusy = false;

        public BaseModel()
        {
            changedProperties = new Dictionary<string, PropertyChangedEventArgs>();
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Notifies on every assignment, even when the value has not changed.
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// The compiler fills in the name from the calling member. Nothing is cached while no
        /// handler is attached, and with a handler attached an explicitly passed null name makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs args = null;
                if (changedProperties.ContainsKey(propertyName))
                {
                    args = changedProperties[propertyName];
                }
                else
                {
                    args = new PropertyChangedEventArgs(propertyName);
                    changedProperties[propertyName] = args;
                }

                PropertyChanged(this, args);
            }
        }
    }
}
