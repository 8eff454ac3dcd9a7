/*
 * Models a delivery that moves items between two locations or addresses, with timestamps and user
 * IDs for completion and confirmation, and a list of DeliveryItem children. Each setter stores its
 * field and raises change notification through the inherited OnPropertyChanged. The ID setter also
 * copies its value into the base entity ID, so attribute and document lookups in EntityBase use
 * this delivery's ID. Source and destination locations are serialized only as IDs. They are
 * fetched lazily through Common.DatabaseHelper, and the fetched Location is cached until the ID
 * changes. The copy constructor duplicates addresses and items but leaves the location caches
 * empty.
 */
using System;
using System.Collections.ObjectModel;

using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Delivery : ElneRel.SmartDispo.BusinessObjects.EntityBase
    {
        /// <summary>
        /// Defaults to 0 in a new instance, while the base entity ID starts at -1 until the
        /// DeliveryID setter runs.
        /// </summary>
        private Int64 _deliveryID;
        private DeliveryType _deliveryType;
        private DateTime _deliveryTime;
        private String _name;
        private Int64? _sourceLocationID;
        /// <summary>
        /// Cache for SourceLocation; it is reused only while its LocationID matches
        /// _sourceLocationID.
        /// </summary>
        private Location _sourceLocation;
        private Int64? _destinationLocationID;
        private Location _destinationLocation;
        private Address _sourceAddress;
        private Address _destinationAddress;
        private DateTime? _completedOn;
        private Int64? _completedBy;
        private DateTime? _confirmedOn;
        private Int64? _confirmedBy;
        private String _comment;
        private ObservableCollection<DeliveryItem> _deliveryItems;

        /// <summary>
        /// Sets the entity type because EntityBase passes it as the type key when it loads
        /// attributes and documents. Addresses start null and the item list starts empty.
        /// </summary>
        public Delivery()
            :base()
        {
            _inheritEntityType = EntityTypes.etDelivery;
            _deliveryType = DeliveryType.dtDelivery;
            _name = "";
            _comment = "";
            _deliveryItems = new ObservableCollection<DeliveryItem>();
            _sourceAddress = null;
            _destinationAddress = null;
        }

        /// <summary>
        /// Addresses and each DeliveryItem are copied through their own copy constructors, so
        /// editing the copy's items leaves the source's items untouched. The location caches are
        /// not copied and are fetched again on first read. The base copy constructor assigns the
        /// attribute and document lists, so both objects share those same lists.
        /// </summary>
        public Delivery(Delivery d) : base(d)
        {
            _deliveryID = d._deliveryID;
            _deliveryType = d._deliveryType;
            _deliveryTime = d._deliveryTime;
            _name = d._name;
            _sourceLocationID = d._sourceLocationID;
            _destinationLocationID = d._destinationLocationID;

            _sourceAddress = d.SourceAddress != null ? new Address(d.SourceAddress) : null;
            _destinationAddress = d.DestinationAddress != null ? new Address(d.DestinationAddress) : null;
            _completedBy = d._completedBy;
            _completedOn = d._completedOn;
            _confirmedBy = d._confirmedBy;
            _confirmedOn = d._confirmedOn;
            _comment = d._comment;

            _deliveryItems = new ObservableCollection<DeliveryItem>();
            if (d._deliveryItems != null)
            {
                foreach (DeliveryItem di in d._deliveryItems)
                    _deliveryItems.Add(new DeliveryItem(di));
            }
        }

        /// <summary>
        /// Hash and equality both use DeliveryID only, so they stay consistent with each other.
        /// Until an ID is assigned, every new Delivery has ID 0, and such instances are equal.
        /// </summary>
        public override int GetHashCode()
        {
            return _deliveryID.GetHashCode();
        }

        /// <summary>
        /// A null or non-Delivery argument fails the type test and yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool ret = obj is Delivery;
            if (!ret)
                return false;
            else
                return Equals((Delivery)obj);
        }

        public bool Equals(Delivery other)
        {
            return _deliveryID == other._deliveryID;
        }

        [DataMember]
        public Int64 DeliveryID
        {
            get { return _deliveryID; }
            // Also writes _entityID, so attribute and document queries made after this setter runs
            // use the delivery's ID rather than -1.
            set
            {
                _deliveryID = value;
                _entityID = value;
                OnPropertyChanged("DeliveryID");
            }
        }

        [DataMember]
        public DeliveryType DeliveryType
        {
            get { return _deliveryType; }
            set
            {
                _deliveryType = value;
                OnPropertyChanged("DeliveryType");
            }
        }

        [DataMember]
        public DateTime DeliveryTime
        {
            get { return _deliveryTime; }
            set
            {
                _deliveryTime = value;
                OnPropertyChanged("DeliveryTime");
            }
        }

        [DataMember]
        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [DataMember]
        public Int64? SourceLocationID
        {
            get { return _sourceLocationID; }
            // Raises SourceLocation as well, because that property is derived from this ID.
            set
            {
                _sourceLocationID = value;
                OnPropertyChanged("SourceLocationID");
                OnPropertyChanged("SourceLocation");
            }
        }

        [IgnoreDataMember]
        public Location SourceLocation
        {
            // Returns null when no ID is set. Otherwise it fetches the location through the
            // database helper when nothing is cached or the cached ID differs. For example, if the
            // cache holds location 3 and the ID is now 5, GetLocation(5) runs and replaces the
            // cache.
            get 
            {
                if (_sourceLocationID.HasValue)
                {
                    if (_sourceLocation == null || _sourceLocation.LocationID != _sourceLocationID.Value)
                    {
                        _sourceLocation = Common.DatabaseHelper.GetLocation(_sourceLocationID.Value);
                    }
                    return _sourceLocation;
                }
                else
                    return null;
            }
            // Only the ID is stored; the Location passed in is not cached, so the next read
            // fetches it by ID unless the cache already holds that ID. Notifications fire only on
            // an actual change. Assigning a location while the ID is null counts as a change,
            // because the lifted comparison of a value with null is unequal.
            set
            {
                if (value == null)
                {
                    if (_sourceLocationID.HasValue)
                    {
                        _sourceLocationID = null;
                        OnPropertyChanged("SourceLocationID");
                        OnPropertyChanged("SourceLocation");
                    }
                }
                else
                {
                    if (value.LocationID != _sourceLocationID)
                    {
                        _sourceLocationID = value.LocationID;
                        OnPropertyChanged("SourceLocationID");
                        OnPropertyChanged("SourceLocation");
                    }
                }
            }
        }
        
        [DataMember]
        public Int64? DestinationLocationID
        {
            get { return _destinationLocationID; }
            set
            {
                _destinationLocationID = value;
                OnPropertyChanged("DestinationLocationID");
                OnPropertyChanged("DestinationLocation");
            }
        }

        /// <summary>
        /// Uses the same lazy lookup and ID-only setter as SourceLocation, applied to the
        /// destination fields.
        /// </summary>
        [IgnoreDataMember]
        public Location DestinationLocation
        {
            get 
            {
                if (_destinationLocationID.HasValue)
                {
                    if (_destinationLocation == null || _destinationLocation.LocationID != _destinationLocationID.Value)
                    {
                        _destinationLocation = Common.DatabaseHelper.GetLocation(_destinationLocationID.Value);
                    }
                    return _destinationLocation;
                }
                else
                    return null;
            }
            set
            {
                if (value == null)
                {
                    if (_destinationLocationID.HasValue)
                    {
                        _destinationLocationID = null;
                        OnPropertyChanged("DestinationLocationID");
                        OnPropertyChanged("DestinationLocation");
                    }
                }
                else
                {
                    if (value.LocationID != _destinationLocationID)
                    {
                        _destinationLocationID = value.LocationID;
                        OnPropertyChanged("DestinationLocationID");
                        OnPropertyChanged("DestinationLocation");
                    }
                }
            }
        }

        /// <summary>
        /// The setter stores the reference as given, so the caller's Address object is shared
        /// rather than copied.
        /// </summary>
        [DataMember]
        public Address SourceAddress
        {
            get { return _sourceAddress; }
            set
            {
                _sourceAddress = value;
                OnPropertyChanged("SourceAddress");
            }
        }

        [DataMember]
        public Address DestinationAddress
        {
            get { return _destinationAddress; }
            set
            {
                _destinationAddress = value;
                OnPropertyChanged("DestinationAddress");
            }
        }

        /// <summary>
        /// Completion and confirmation each pair a nullable timestamp with a nullable user ID, and
        /// each of the four is set independently.
        /// </summary>
        [DataMember]
        public DateTime? CompletedOn
        {
            get { return _completedOn; }
            set
            {
                _completedOn = value;
                OnPropertyChanged("CompletedOn");
            }
        }

        [DataMember]
        public Int64? CompletedBy
        {
            get { return _completedBy; }
            set
            {
                _completedBy = value;
                OnPropertyChanged("CompletedBy");
            }
        }

        [DataMember]
        public DateTime? ConfirmedOn
        {
            get { return _confirmedOn; }
            set
            {
                _confirmedOn = value;
                OnPropertyChanged("ConfirmedOn");
            }
        }

        [DataMember]
        public Int64? ConfirmedBy
        {
            get { return _confirmedBy; }
            set
            {
                _confirmedBy = value;
                OnPropertyChanged("ConfirmedBy");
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

        /// <summary>
        /// Replacing the list raises DeliveryItems. Adds and removes inside the collection are
        /// reported only by the ObservableCollection's own events.
        /// </summary>
        [DataMember]
        public ObservableCollection<DeliveryItem> DeliveryItems
        {
            get { return _deliveryItems; }
            set
            {
                _deliveryItems = value;
                OnPropertyChanged("DeliveryItems");
            }
        }
    }
}
