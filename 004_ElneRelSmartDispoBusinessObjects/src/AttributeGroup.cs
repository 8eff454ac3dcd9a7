/*
 * Describes a named group of attribute types, where each membership is an
 * AttributeGroup_AttributeType link row carrying the group ID, the attribute type ID and a
 * ShouldBeSet flag. Setting AttributeGroupID also writes the base _entityID, so EntityBase
 * identity follows the group key. A link row loads its AttributeType on first read through
 * Common.DatabaseHelper and caches it; assigning a new AttributeTypeID drops that cache so the
 * next read loads the matching type. Equality of both classes is by their own ID field only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AttributeGroup : EntityBase
    {
        /// <summary>
        /// The empty list lets ContainsAttribute run on a fresh group without a null check.
        /// </summary>
        public AttributeGroup()
        {
            _inheritEntityType = EntityTypes.etAttributeGroup;
            _name = "";
            _attributeTypes = new List<AttributeGroup_AttributeType>();
        }

        /// <summary>
        /// The copy shares the same AttributeTypes list instance with the source, so adding or
        /// removing a link through one is seen by the other.
        /// </summary>
        public AttributeGroup(AttributeGroup ag) : base(ag)
        {
            _attributeGroupID = ag._attributeGroupID;
            _name = ag._name;
            _attributeTypes = ag._attributeTypes;
        }

        private long _attributeGroupID;
        private string _name;
        private List<AttributeGroup_AttributeType> _attributeTypes;

        [DataMember]
        public long AttributeGroupID { get { return _attributeGroupID; } set { _attributeGroupID = value; _entityID = value; OnPropertyChanged("AttributeGroupID"); } }
        [DataMember]
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
        [DataMember]
        public List<AttributeGroup_AttributeType> AttributeTypes { get { return _attributeTypes; } set { _attributeTypes = value; OnPropertyChanged("AttributeTypes"); } }

        /// <summary>
        /// Linear scan comparing AttributeTypeID; a group whose AttributeTypes was set to null
        /// throws NullReferenceException here.
        /// </summary>
        public bool ContainsAttribute(long attrTypeID)
        {
            foreach(AttributeGroup_AttributeType agaType in _attributeTypes)
            {
                if (attrTypeID == agaType.AttributeTypeID) return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return _attributeGroupID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AttributeGroup)) return false;
            return Equals((AttributeGroup)obj);
        }

        public bool Equals(AttributeGroup other)
        {
            return _attributeGroupID == other._attributeGroupID;
        }
    }

    [DataContract]
    public class AttributeGroup_AttributeType : NotifyBase
    {
        public AttributeGroup_AttributeType()
        { }

        private long _attributeGroup_AttributeTypeID;
        private long _attributeGroupID;
        private long _attributeTypeID;
        private AttributeType _attributeType;
        /// <summary>
        /// Defaults to false, so a new link row does not have the flag unless it is set.
        /// </summary>
        private bool _shouldBeSet = false;

        public override int GetHashCode()
        {
            return _attributeGroup_AttributeTypeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AttributeGroup_AttributeType)) return false;
            return Equals((AttributeGroup_AttributeType)obj);
        }

        public bool Equals(AttributeGroup_AttributeType other)
        {
            return _attributeGroup_AttributeTypeID == other._attributeGroup_AttributeTypeID;
        }

        [DataMember]
        public long AttributeGroup_AttributeTypeID { get { return _attributeGroup_AttributeTypeID; } set { _attributeGroup_AttributeTypeID = value; OnPropertyChanged("AttributeGroup_AttributeTypeID"); } }
        [DataMember]
        public long AttributeGroupID { get { return _attributeGroupID; } set { _attributeGroupID = value; OnPropertyChanged("AttributeGroupID"); } }
        /// <summary>
        /// Clearing the cached object here forces the next AttributeType read to load the type for
        /// the new ID instead of returning the old one.
        /// </summary>
        [DataMember]
        public long AttributeTypeID { get { return _attributeTypeID; } set { _attributeTypeID = value; _attributeType = null; OnPropertyChanged("AttributeTypeID"); OnPropertyChanged("AttributeType"); } }
        [DataMember]
        public bool ShouldBeSet { get { return _shouldBeSet; } set { _shouldBeSet = value; OnPropertyChanged("ShouldBeSet"); } }
        [IgnoreDataMember]
        public AttributeType AttributeType
        {
            // Loads only when nothing is cached and the ID is above 0; an ID of 0 or below returns
            // null without calling the database helper. Once loaded, the object is reused until
            // AttributeTypeID is reassigned, so later database changes are not seen.
            // Common.DatabaseHelper must be assigned before the first load.
            get
            {
                if (_attributeType == null)
                {
                    if (_attributeTypeID > 0)
                    {
                        _attributeType = Common.DatabaseHelper.GetAttributeType(_attributeTypeID);
                    }
                }
                return _attributeType;
            }
            set
            {
                // Takes the ID from the given type and caches it in one step; null throws, so the
                // link cannot be cleared through this property.
                if (value != null)
                {
                    _attributeTypeID = value.AttributeTypeID;
                    _attributeType = value;
                    OnPropertyChanged("AttributeType");
                    OnPropertyChanged("AttributeTypeID");
                }
                else
                {
                    throw new Exception("AttributeTypeID needs an value!");
                }
            }
        }
    }
}
