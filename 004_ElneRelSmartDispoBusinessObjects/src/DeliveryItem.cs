/*
 * Models one line of a delivery: an amount of an Asset, optionally tied back to an OrderItem, plus
 * the parent DeliveryID. The scalar IDs are the serialized state. Delivery, Item and RefOrderItem
 * are resolved through Common.DatabaseHelper on read and cached until the matching ID changes. The
 * copy constructor copies only IDs, amount and comment, so a copy starts with empty caches and
 * resolves them again.
 */
using System;

using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class DeliveryItem : ElneRel.SmartDispo.BusinessObjects.EntityBase
    {
        private Int64 _deliveryItemID;
        private Int64 _deliveryID;
        private Delivery _delivery;
        private Int32 _amount;
        private Int64? _itemID;
        private Asset _item;
        private Int64? _refOrderItemID;
        private OrderItem _refOrderItem;
        private String _comment;

        /// <summary>
        /// Amount starts at 1. _deliveryID stays 0 until it is set, and the Delivery getter would
        /// pass that 0 to the database lookup.
        /// </summary>
        public DeliveryItem()
            : base()
        {
            _inheritEntityType = EntityTypes.etDeliveryItem;
            _comment = "";
            _amount = 1;
        }

        public DeliveryItem(DeliveryItem d)
            : base(d)
        {
            _deliveryItemID = d._deliveryItemID;
            _deliveryID = d._deliveryID;
            _amount = d._amount;
            _itemID = d._itemID;
            _refOrderItemID = d._refOrderItemID;
            _comment = d._comment;
        }

        /// <summary>
        /// Identity rests on DeliveryItemID alone. New items all share ID 0 until one is assigned,
        /// so they compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return _deliveryItemID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool ret = obj is DeliveryItem;
            if (!ret)
                return false;
            else
                return Equals((DeliveryItem)obj);
        }

        public bool Equals(DeliveryItem other)
        {
            return _deliveryItemID == other._deliveryItemID;
        }

        [DataMember]
        public Int64 DeliveryItemID
        {
            get { return _deliveryItemID; }
            // Mirrors the ID into _entityID, so attribute and document lookups in EntityBase use
            // this item's ID.
            set
            {
                _deliveryItemID = value;
                _entityID = value;
                OnPropertyChanged("DeliveryItemID");
            }
        }

        [DataMember]
        public Int64 DeliveryID
        {
            get { return _deliveryID; }
            // Setting this does not clear the cached Delivery. The Delivery getter detects the
            // mismatch on its next read and fetches again.
            set
            {
                _deliveryID = value;
                OnPropertyChanged("DeliveryID");
            }
        }

        [DataMember]
        public Int32 Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }

        [DataMember]
        public Int64? ItemID
        {
            get { return _itemID; }
            set
            {
                _itemID = value;
                OnPropertyChanged("ItemID");
            }
        }

        [DataMember]
        public Int64? RefOrderItemID
        {
            get { return _refOrderItemID; }
            set
            {
                _refOrderItemID = value;
                OnPropertyChanged("RefOrderItemID");
            }
        }

        [DataMember]
        public String Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        [IgnoreDataMember]
        public Delivery Delivery
        {
            get
            {
                // Cached and checked against the current ID, so it reloads when DeliveryID changes.
                if (_delivery == null || _delivery.DeliveryID != _deliveryID)
                {
                    _delivery = Common.DatabaseHelper.GetDelivery(_deliveryID);
                }
                return _delivery;
            }
        }

        [IgnoreDataMember]
        public Asset Item
        {
            get
            {
                if (_itemID.HasValue)
                {
                    // Like Delivery, this cache is checked against the current ID and reloads
                    // when ItemID changes.
                    if (_item == null || _item.AssetID != _itemID.Value)
                    {
                        _item = Common.DatabaseHelper.GetAsset(_itemID.Value);
                    }

                    return _item;
                }
                else
                    return null;
            }
        }

        [IgnoreDataMember]
        public OrderItem RefOrderItem
        {
            // Returns null without a RefOrderItemID. Otherwise the order item is fetched by ID and
            // cached until the cached OrderItemID differs.
            get
            {
                if (_refOrderItemID.HasValue)
                {
                    if (_refOrderItem == null || _refOrderItem.OrderItemID != _refOrderItemID.Value)
                    {
                        _refOrderItem = Common.DatabaseHelper.GetOrderItem(_refOrderItemID.Value);
                    }

                    return _refOrderItem;
                }
                else
                    return null;
            }
        }
    }
}
