/*
 * Serializable location entity; setting LocationID also copies the value into the inherited
 * _entityID and raises PropertyChanged.
 */
using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Location : EntityBase
    {
        private Int64 _locationID;

        [DataMember]
        public Int64 LocationID
        {
            get { return _locationID; }
            set
            {
                _locationID = value;
                // DataContractSerializer fills LocationID through this setter, so a deserialized
                // Location has _entityID set as well.
                _entityID = value;
                OnPropertyChanged("LocationID");
            }
        }
    }
}
