using System.ComponentModel;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel
{
    /// <summary>
    /// Base implementation of a view model. Provides some "default" implementations.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Called when the value of a property changes.
        /// Throws an property changed event.
        /// </summary>
        /// <param name="propertyName">The name of the property which has changed.</param>
        protected virtual void OnPropertyChanged([NotNull] string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [CanBeNull] public event PropertyChangedEventHandler PropertyChanged;
    }
}
