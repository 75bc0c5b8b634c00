/*
 * Holds the PC, control and brew key names of one key binding and raises PropertyChanged with the
 * matching property name on every setter call, even when the value is unchanged, so bound views
 * refresh. The constructor assigns the fields directly and raises nothing.
 */
using System.ComponentModel;

namespace ProfileCreator
{
    public class KeyMap:INotifyPropertyChanged
    {
        private string _pcKey;
        private string _controlKey;
        private string _brewKey;
        
        public KeyMap(string pcKey, string controlKey, string brewKey)
        {
            _pcKey = pcKey;
            _controlKey = controlKey;
            _brewKey = brewKey;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public string PCKey
        {
            get { return _pcKey; }
            set { _pcKey = value;
            OnPropertyChanged("PCKey");
            }
        }

        public string ControlKey
        {
            get { return _controlKey; }
            set { _controlKey = value;
            OnPropertyChanged("ControlKey");
            }
        }

        public string BrewKey
        {
            get { return _brewKey; }
            set { _brewKey = value;
            OnPropertyChanged("BrewKey");
            }
        }

    }
}
