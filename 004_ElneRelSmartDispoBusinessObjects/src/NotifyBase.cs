using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Base of the business objects: raises PropertyChanged so bound views refresh. A data contract
    /// itself, so that DataContractSerializer accepts the derived classes; the event is no member.
    /// </summary>
    [DataContract]
    public class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
