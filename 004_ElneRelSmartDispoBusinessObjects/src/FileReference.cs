/*
 * Describes a stored file: display name, path, name parts, length, timestamps and hash. As an
 * EntityBase subclass it also carries attributes, documents and audit fields keyed by its own ID.
 * The ID setter copies the value into the base entity ID, and equality and hashing use
 * FileReferenceID alone. Two plain response classes report the outcome of upload and fetch calls.
 * Each holds a status that starts at -1, an error message and a stack trace, and the upload
 * response also holds the resulting ID.
 */
using System;

using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class FileReference : EntityBase
    {
        #region Member Variables
        private Int64 _fileReferenceID;
        private String _name;
        private String _fullFileName;
        private String _fileName;
        private String _fileExtension;
        private Int64 _fileLength;
        private DateTime _fileCreationTime;
        private DateTime _fileLastWriteTime;
        private String _fileHash;
        #endregion

        /// <summary>
        /// The base constructor runs implicitly first and sets the type key to invalid. This line
        /// then replaces it, so attribute and document lookups use the file-reference type.
        /// </summary>
        public FileReference()
        {
            _inheritEntityType = EntityTypes.etFileReference;
        }

        /// <summary>
        /// Copies all fields. The base copy constructor shares the attribute and document lists
        /// with fr.
        /// </summary>
        public FileReference(FileReference fr)
            : base(fr)
        {
            _fileReferenceID = fr._fileReferenceID;
            _name = fr._name;
            _fullFileName = fr._fullFileName;
            _fileName = fr._fileName;
            _fileExtension = fr._fileExtension;
            _fileLength = fr._fileLength;
            _fileCreationTime = fr._fileCreationTime;
            _fileLastWriteTime = fr._fileLastWriteTime;
            _fileHash = fr._fileHash;
        }

        /// <summary>
        /// Unsaved instances all have ID 0, so they hash and compare alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _fileReferenceID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool ret = obj is FileReference;
            if (!ret)
                return false;
            else
                return Equals((FileReference)obj);
        }

        public bool Equals(FileReference other)
        {
            return _fileReferenceID == other._fileReferenceID;
        }

        #region Properties
        [DataMember]
        public Int64 FileReferenceID
        {
            get { return _fileReferenceID; }
            // Keeping _entityID in step means EntityBase lookups use this ID.
            set
            {
                _fileReferenceID = value;
                _entityID = value;
                OnPropertyChanged("FileReferenceID");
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

        /// <summary>
        /// Excluded from the data contract, so the full path is not serialized with the rest of the
        /// record.
        /// </summary>
        [IgnoreDataMember]
        public String FullFileName
        {
            get { return _fullFileName; }
            set
            {
                _fullFileName = value;
                OnPropertyChanged("FullFileName");
            }
        }

        [DataMember]
        public String FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        [DataMember]
        public String FileExtension
        {
            get { return _fileExtension; }
            set
            {
                _fileExtension = value;
                OnPropertyChanged("FileExtension");
            }
        }

        [DataMember]
        public Int64 FileLength
        {
            get { return _fileLength; }
            set
            {
                _fileLength = value;
                OnPropertyChanged("FileLength");
            }
        }

        [DataMember]
        public DateTime FileCreationTime
        {
            get { return _fileCreationTime; }
            set
            {
                _fileCreationTime = value;
                OnPropertyChanged("FileCreationTime");
            }
        }

        [DataMember]
        public DateTime FileLastWriteTime
        {
            get { return _fileLastWriteTime; }
            set
            {
                _fileLastWriteTime = value;
                OnPropertyChanged("FileLastWriteTime");
            }
        }

        /// <summary>
        /// Also excluded from the data contract, like FullFileName.
        /// </summary>
        [IgnoreDataMember]
        public String FileHash
        {
            get { return _fileHash; }
            set
            {
                _fileHash = value;
                OnPropertyChanged("FileHash");
            }
        }
        #endregion
    }

    /// <summary>
    /// Status starts at -1 and keeps that value until it is set. FileReferenceID stays 0 unless it
    /// is assigned.
    /// </summary>
    public class UploadFileResponse
    {
        #region Properties
        public Int64 FileReferenceID
        {
            get;
            set;
        }

        public Int32 Status
        {
            get;
            set;
        }

        public String ErrorMessage
        {
            get;
            set;
        }

        public String StackTrace
        {
            get;
            set;
        }
        #endregion

        public UploadFileResponse()
        {
            Status = -1;
        }
    }

    /// <summary>
    /// Uses the same status default as UploadFileResponse, but has no ID field.
    /// </summary>
    public class GetFileResponse
    {
        #region Properties

        public Int32 Status
        {
            get;
            set;
        }

        public String ErrorMessage
        {
            get;
            set;
        }

        public String StackTrace
        {
            get;
            set;
        }
        #endregion

        public GetFileResponse()
        {
            Status = -1;
        }
    }
}
