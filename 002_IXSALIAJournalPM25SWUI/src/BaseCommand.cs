using System;
using JetBrains.Annotations;
using System.Windows.Input;

namespace IXSALIA.Journal.PM25SW.UI
{
    /// <summary>
    /// Base Command. Provides a base implementation of ICommand to avoid code duplicates in the concret ICommand implementations.
    /// </summary> 
    public abstract class BaseCommand : ICommand
    {
        public abstract void Execute(object parameter);

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        [NotNull] 
        public virtual void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        [CanBeNull] public event EventHandler CanExecuteChanged;
    }
}
