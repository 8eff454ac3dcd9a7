/*
 * A log record holding a creation time, an optional creator, a message type, an optional resource
 * type and ID, an operation name, and message and stack-trace text. It derives from NotifyBase,
 * not EntityBase, so it has no attributes or audit fields of its own. Every setter raises change
 * notification. Equality and hashing use HistoryID alone.
 */
using System;

using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class History : NotifyBase
    {
        #region Member Variables
        private Int64 _historyID;
        private DateTime _createdAt;
        /// <summary>
        /// Nullable here, unlike EntityBase.CreatedBy, so a record can have no creator.
        /// </summary>
        private Int64? _createdBy;
        private HistoryMessageTypes _messageType;
        /// <summary>
        /// Resource type and resource ID are both optional and set separately; nothing ties one to
        /// the other.
        /// </summary>
        private ResourceTypes? _resourceType;
        private Int64? _resourceID;
        private String _operation;

        /// <summary>
        /// Message, stack trace and operation start null, because no constructor sets them.
        /// </summary>
        private String _message;
        private String _stackTrace;
        #endregion

        /// <summary>
        /// With no constructor, new records have ID 0 and compare equal to one another until an ID
        /// is set.
        /// </summary>
        public override int GetHashCode()
        {
            return _historyID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool ret = obj is History;
            if (!ret)
                return false;
            else
                return Equals((History)obj);
        }

        public bool Equals(History other)
        {
            return _historyID == other._historyID;
        }

        #region Properties
        [DataMember]
        public Int64 HistoryID
        {
            get { return _historyID; }
            set
            {
                _historyID = value;
                OnPropertyChanged("HistoryID");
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
        public Int64? CreatedBy
        {
            get { return _createdBy; }
            set
            {
                _createdBy = value;
                OnPropertyChanged("CreatedBy");
            }
        }

        [DataMember]
        public HistoryMessageTypes MessageType
        {
            get { return _messageType; }
            set
            {
                _messageType = value;
                OnPropertyChanged("MessageType");
            }
        }

        [DataMember]
        public ResourceTypes? ResourceType
        {
            get { return _resourceType; }
            set
            {
                _resourceType = value;
                OnPropertyChanged("ResourceType");
            }
        }

        [DataMember]
        public Int64? ResourceID
        {
            get { return _resourceID; }
            set
            {
                _resourceID = value;
                OnPropertyChanged("ResourceID");
            }
        }

        [DataMember]
        public String Operation
        {
            get { return _operation; }
            set
            {
                _operation = value;
                OnPropertyChanged("Operation");
            }
        }

        [DataMember]
        public String Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        [DataMember]
        public String StackTrace
        {
            get { return _stackTrace; }
            set
            {
                _stackTrace = value;
                OnPropertyChanged("StackTrace");
            }
        }
        #endregion
    }
}
