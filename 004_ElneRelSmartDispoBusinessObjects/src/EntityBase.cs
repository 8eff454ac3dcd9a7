/*
 * Base class for stored entities. It holds the entity ID and type key, lazily loaded attributes
 * and documents, an import key, status, version and audit fields. Subclasses set
 * _inheritEntityType in their constructors and copy their own ID into _entityID. loadAttributes
 * and loadDocuments pass both values to Common.DatabaseHelper on first access and cache the
 * result. Typed getters and the SetAttributeValue overloads find attributes by attribute type ID,
 * and the setters create a new attribute when none matches. User objects for the audit IDs are
 * fetched on first read and then kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class EntityBase : NotifyBase
    {
        #region Member Variables

        // attributes 
        // documents
        // fileReferences
        // importKey
        // status
        // version

        // createdAt
        // createdBy
        // createdByUser
        // deletedAt
        // deletedBy
        // deletedByUser
        // modifiedAt
        // modifiedBy
        // modifiedByUser

        protected EntityTypes _inheritEntityType;
        /// <summary>
        /// Starts at -1 until a subclass ID setter overwrites it. Together with the type key it
        /// forms the database lookup key.
        /// </summary>
        protected Int64 _entityID;
        /// <summary>
        /// Built around this entity in each constructor and exposed read-only as Attributes2.
        /// </summary>
        protected AttributeCollection _attributeCollection;

        /// <summary>
        /// Null means not yet loaded. loadAttributes replaces null with the database result or an
        /// empty list.
        /// </summary>
        private List<Attribute> _attributes;
        private ObservableCollection<Document> _documents;
        private String _importKey;
        private Int32 _status;
        private Int64 _version;

        private DateTime _createdAt;
        private Int64 _createdBy;
        private User _createdByUser;
        private DateTime? _deletedAt;
        private Int64? _deletedBy;
        private User _deletedByUser;
        private DateTime _modifiedAt;
        private Int64 _modifiedBy;
        private User _modifiedByUser;

        #endregion

        #region Constructors
        /// <summary>
        /// Version and Status are set through their setters, so change notifications fire during
        /// construction.
        /// </summary>
        public EntityBase()
        {
            _entityID = -1;
            _inheritEntityType = EntityTypes.etInvalid;
            _attributes = null;
            _documents = null;
            _importKey = "";
            Version = 1;
            Status = 1;
            _attributeCollection = new AttributeCollection(this);
        }

        /// <summary>
        /// Copies values field by field. _attributes and _documents are assigned, so the copy
        /// shares the same list objects with eb. The User caches are left null and are fetched on
        /// demand, and a new AttributeCollection is built for the copy.
        /// </summary>
        public EntityBase(EntityBase eb)
        {
            _inheritEntityType = eb._inheritEntityType;
            _entityID = eb._entityID;
            _attributes = eb._attributes;
            _documents = eb._documents;
            _importKey = eb._importKey;
            _status = eb._status;
            _version = eb._version;
            _createdAt = eb._createdAt;
            _createdBy = eb._createdBy;
            _deletedAt = eb._deletedAt;
            _deletedBy = eb._deletedBy;
            _modifiedAt = eb._modifiedAt;
            _modifiedBy = eb._modifiedBy;

            _attributeCollection = new AttributeCollection(this);
        }
        #endregion

        #region Properties
        [DataMember]
        public List<Attribute> Attributes
        {
            // Reading triggers the lazy load, so the getter never returns null. Assigning null
            // through the setter makes the next read load from the database again.
            get 
            {
                loadAttributes();
                return _attributes;
            }
            set
            {
                // Attributes2 is notified too, since its collection was built around this entity.
                _attributes = value;
                OnPropertyChanged("Attributes");
                OnPropertyChanged("Attributes2");
            }
        }

        /// <summary>
        /// Matches on AttributeID, not on the attribute type ID used by GetAttribute. It does not
        /// trigger loading, so it returns false when attributes have not been read yet.
        /// </summary>
        public Boolean HasAttribute(Int64 id)
        {
            if (_attributes != null)
            {
                foreach (Attribute a in _attributes)
                {
                    if (a.AttributeID == id)
                        return true;
                }
            }
            return false;
        }

        [IgnoreDataMember]
        public AttributeCollection Attributes2
        {
            get { return _attributeCollection; }
        }

        [DataMember]
        public ObservableCollection<Document> Documents
        {
            // Like Attributes, a read triggers the lazy load and never yields null.
            get 
            {
                loadDocuments();
                return _documents;
            }
            set 
            {
                _documents = value;
                OnPropertyChanged("Documents");
            }
        }

        /// <summary>
        /// Checks only documents that are already loaded; it does not call loadDocuments.
        /// </summary>
        public Boolean HasDocument(Int64 id)
        {
            if (_documents != null)
            {
                foreach (Document d in _documents)
                {
                    if (d.DocumentID == id)
                        return true;
                }
            }
            return false;
        }

        [DataMember]
        public String ImportKey
        {
            get { return _importKey; }
            set 
            {
                _importKey = value;
                OnPropertyChanged("ImportKey");
            }
        }

        [DataMember]
        public Int32 Status
        {
            get { return _status; }
            set 
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        [DataMember]
        public Int64 Version
        {
            get { return _version; }
            set 
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        [DataMember]
        public DateTime CreatedAt
        {
            get { return _createdAt; }
            set 
            {
                _createdAt = value;
                OnPropertyChanged("CreatedAt");
            }
        }

        [DataMember]
        public Int64 CreatedBy
        {
            get { return _createdBy; }
            set 
            {
                _createdBy = value;
                OnPropertyChanged("CreatedBy");
            }
        }

        [DataMember]
        public DateTime? DeletedAt
        {
            get { return _deletedAt; }
            set 
            {
                _deletedAt = value;
                OnPropertyChanged("DeletedAt");
            }
        }

        [DataMember]
        public Int64? DeletedBy
        {
            get { return _deletedBy; }
            set 
            {
                _deletedBy = value;
                OnPropertyChanged("DeletedBy");
            }
        }

        [DataMember]
        public DateTime ModifiedAt
        {
            get { return _modifiedAt; }
            set 
            {
                _modifiedAt = value;
                OnPropertyChanged("ModifiedAt");
            }
        }

        [DataMember]
        public Int64 ModifiedBy
        {
            get { return _modifiedBy; }
            set 
            {
                _modifiedBy = value;
                OnPropertyChanged("ModifiedBy");
            }
        }

        [IgnoreDataMember]
        public User CreatedByUser
        {
            // Fetched once using _createdBy and then kept; a later CreatedBy change does not
            // replace the cached user.
            get 
            {
                if (_createdByUser == null)
                {
                    _createdByUser = Common.DatabaseHelper.GetUser(_createdBy);
                }
                return _createdByUser;
            }
        }

        [IgnoreDataMember]
        public User DeletedByUser
        {
            // Returns null when no deleter ID is set. Otherwise the user is fetched once and kept,
            // as with CreatedByUser.
            get 
            {
                if (_deletedBy.HasValue)
                {
                    if (_deletedByUser == null)
                    {
                        _deletedByUser = Common.DatabaseHelper.GetUser(_deletedBy.Value);
                    }
                    return _deletedByUser;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Fetched once using _modifiedBy and then kept, like CreatedByUser.
        /// </summary>
        [IgnoreDataMember]
        public User ModifiedByUser
        {
            get 
            {
                if (_modifiedByUser == null)
                {
                    _modifiedByUser = Common.DatabaseHelper.GetUser(_modifiedBy);
                }

                return _modifiedByUser;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing unless _attributes is null. If the database helper is absent or returns
        /// null, an empty list is stored. After this call _attributes is therefore non-null, and
        /// later calls do not query again. If it runs before the subclass sets its ID, the query
        /// uses ID -1.
        /// </summary>
        private void loadAttributes()
        {
            if (_attributes == null)
            {
                if (Common.DatabaseHelper != null)
                {
                    _attributes = Common.DatabaseHelper.GetAttributes(_entityID, (Int32)_inheritEntityType);
                }
                if (_attributes == null)
                    _attributes = new List<Attribute>();
            }
        }

        /// <summary>
        /// Follows the same caching rule as loadAttributes, applied to documents.
        /// </summary>
        private void loadDocuments()
        {
            if (_documents == null)
            {
                if (Common.DatabaseHelper != null)
                {
                    _documents = Common.DatabaseHelper.GetDocuments(_entityID, (Int32)_inheritEntityType);
                }

                if (_documents == null)
                    _documents = new ObservableCollection<Document>();
            }
        }

        /// <summary>
        /// Loads attributes first, then returns the first attribute whose AttributeTypeID matches,
        /// or null when none does.
        /// </summary>
        public Attribute GetAttribute(Int64 attrTypeID)
        {
            loadAttributes();

            if (_attributes != null)
            {
                foreach (Attribute a in _attributes)
                {
                    if (a.AttributeTypeID == attrTypeID)
                    {
                        return a;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each typed getter returns null when the attribute is missing; otherwise it returns the
        /// matching typed field of the attribute found.
        /// </summary>
        public Double? GetAttributeDoubleValue(Int64 attrTypeID)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
                return a.DoubleAttribute;
            else
                return null;
        }

        public String GetAttributeStringValue(Int64 attrTypeID)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
                return a.TextAttribute;
            else
                return null;
        }
        
        public DateTime? GetAttributeDateTimeValue(Int64 attrTypeID)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
                return a.DateTimeAttribute;
            else
                return null;
        }

        public Int32? GetAttributeIntValue(Int64 attrTypeID)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
                return a.IntAttribute;
            else
                return null;
        }
        
        /// <summary>
        /// Removes only the first attribute of that type and returns; any later duplicates remain.
        /// </summary>
        public void RemoveAttribute(Int64 attrTypeID)
        {
            loadAttributes();

            if (_attributes != null)
            {
                for (int i = 0; i < _attributes.Count; i++)
                {
                    if (_attributes[i].AttributeTypeID == attrTypeID)
                    {
                        _attributes.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the first matching attribute in place, or appends a new Attribute carrying only
        /// the type ID and the value. No change notification is raised either way. The other
        /// overloads follow the same pattern for their value types.
        /// </summary>
        public void SetAttributeValue(Int64 attrTypeID, Double value)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
            {
                a.DoubleAttribute = value;
            }
            else
            {
                if (_attributes == null)
                    _attributes = new List<Attribute>();
                Attribute addAttr = new Attribute();
                addAttr.AttributeTypeID = attrTypeID;
                addAttr.DoubleAttribute = value;
                _attributes.Add(addAttr);
            }
        }

        public void SetAttributeValue(Int64 attrTypeID, String value)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
            {
                a.TextAttribute = value;
            }
            else
            {
                if (_attributes == null)
                    _attributes = new List<Attribute>();
                Attribute addAttr = new Attribute();
                addAttr.AttributeTypeID = attrTypeID;
                addAttr.TextAttribute = value;
                _attributes.Add(addAttr);
            }
        }
        
        public void SetAttributeValue(Int64 attrTypeID, DateTime value)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
            {
                a.DateTimeAttribute = value;
            }
            else
            {
                if (_attributes == null)
                    _attributes = new List<Attribute>();
                Attribute addAttr = new Attribute();
                addAttr.AttributeTypeID = attrTypeID;
                addAttr.DateTimeAttribute = value;
                _attributes.Add(addAttr);
            }
        }

        public void SetAttributeValue(Int64 attrTypeID, Int32 value)
        {
            Attribute a = GetAttribute(attrTypeID);
            if (a != null)
            {
                a.IntAttribute = value;
            }
            else
            {
                if (_attributes == null)
                    _attributes = new List<Attribute>();
                Attribute addAttr = new Attribute();
                addAttr.AttributeTypeID = attrTypeID;
                addAttr.IntAttribute = value;
                _attributes.Add(addAttr);
            }
        }
    }
}
