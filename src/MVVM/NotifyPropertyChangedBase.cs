/*
 * Base for bindable models; the empty initial delegate lets the event be raised with no null
 * check.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tordavia.FCM.MVVM
{
    internal class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// When called from a setter with no argument, name becomes that property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
