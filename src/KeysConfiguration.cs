/*
 * Exposes an ObservableCollection of KeyMap through a get-only IList property, so callers edit the
 * list in place and bindings see additions and removals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ProfileCreator
{
    public class KeysConfiguration
    {
        private ObservableCollection<KeyMap> _keysMapping = new ObservableCollection<KeyMap>();

        public IList<KeyMap> KeysMapping
        {
            get { return _keysMapping; }
        }
    }
}
