/*
 * Links a stored file to an entity through EntityID and EntityType. It also holds a free-text
 * DocumentType, the file's ID and an optional loaded FileReference. It derives from NotifyBase
 * rather than EntityBase, so it has no attributes, status or audit fields. Each setter raises its
 * own change notification, and equality and hashing use DocumentID alone.
 */
using System;

using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Document : NotifyBase
    {
        #region Member Variables
        private Int64 _documentID;
        /// <summary>
        /// Nullable; together with _entityType it names the owning entity.
        /// </summary>
        private Int64? _entityID;
        private EntityTypes _entityType;
        private String _documentType;
        private Int64 _fileReferenceID;
        private FileReference _fileReference;
        #endregion

        public Document()
        {
            _fileReference = null;
            _documentType = "";
        }

        /// <summary>
        /// Copies fields one by one. The FileReference is assigned, not cloned, so both documents
        /// hold the same object.
        /// </summary>
        public Document(Document node)
        {
            _documentID = node._documentID;
            _entityID = node._entityID;
            _entityType = node._entityType;
            _documentType = node._documentType;
            _fileReferenceID = node._fileReferenceID;
            _fileReference = node._fileReference;
        }

        /// <summary>
        /// Unsaved documents all have ID 0, so they hash and compare alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _documentID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool ret = obj is Document;
            if (!ret)
                return false;
            else
                return Equals((Document)obj);
        }

        public bool Equals(Document other)
        {
            return _documentID == other._documentID;
        }

        #region Properties
        [DataMember]
        public Int64 DocumentID
        {
            get { return _documentID; }
            set 
            {
                _documentID = value;
                OnPropertyChanged("DocumentID");
            }
        }

        [DataMember]
        public Int64? EntityID
        {
            get { return _entityID; }
            set
            {
                _entityID = value;
                OnPropertyChanged("EntityID");
            }
        }

        [DataMember]
        public EntityTypes EntityType
        {
            get { return _entityType; }
            set
            {
                _entityType = value;
                OnPropertyChanged("EntityType");
            }
        }

        [DataMember]
        public String DocumentType
        {
            get { return _documentType; }
            set
            {
                _documentType = value;
                OnPropertyChanged("DocumentType");
            }
        }

        /// <summary>
        /// FileReferenceID and FileReference are set independently, and both are serialized.
        /// Changing one leaves the other as it was.
        /// </summary>
        [DataMember]
        public Int64 FileReferenceID
        {
            get { return _fileReferenceID; }
            set
            {
                _fileReferenceID = value;
                OnPropertyChanged("FileReferenceID");
            }
        }

        [DataMember]
        public FileReference FileReference
        {
            get { return _fileReference; }
            set
            {
                _fileReference = value;
                OnPropertyChanged("FileReference");
            }
        }
        #endregion
    }
}
