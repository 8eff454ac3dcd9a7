/*
 * Serializable order item entity; setting OrderItemID also copies the value into the inherited
 * _entityID and raises PropertyChanged.
 */
using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class OrderItem : EntityBase
    {
        private Int64 _orderItemID;

        [DataMember]
        public Int64 OrderItemID
        {
            get { return _orderItemID; }
            set
            {
                _orderItemID = value;
                // DataContractSerializer fills OrderItemID through this setter, so a deserialized
                // OrderItem has _entityID set as well.
                _entityID = value;
                OnPropertyChanged("OrderItemID");
            }
        }
    }
}
