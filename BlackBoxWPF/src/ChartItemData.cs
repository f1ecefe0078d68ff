/*
 * Holds a timestamped float and raises PropertyChanged for Value only when the new value differs,
 * so bindings react to real changes; Time raises no notification.
 */
using System;
using System.ComponentModel;

namespace BlackBoxWPF
{
    internal class ChartItemData : INotifyPropertyChanged
    {
        private float _value;

        public DateTime Time { get; set; }

        public float Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // The handler is copied to a local so that an unsubscribe between the null
                    // check and the call cannot leave it null.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("Value"));
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
