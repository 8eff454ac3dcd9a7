using System;
using System.ComponentModel;
using System.Windows;

namespace PELLERIX.Common
{
    /// <summary>
    /// Base of the data-bound objects: a DependencyObject that raises PropertyChanged. While
    /// FunctionDebug.ActivateProfiling is on, each notification is reported to FunctionDebug with the
    /// number of PropertyChanged handlers, unless the caller passes false for high-frequency properties.
    /// </summary>
    public abstract class PropertyNotifyBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName, true);
        }

        protected void OnPropertyChanged(string propertyName, bool profile)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (profile && FunctionDebug.ActivateProfiling)
                FunctionDebug.PropertyCalled(GetType().FullName, propertyName, handler == null ? 0 : handler.GetInvocationList().Length);
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
