/*
 * A named string setting stored as an entity, optionally tied to a UserID. Setting ConfigurationID
 * also writes the base _entityID so EntityBase identity follows it, and equality and hashing use
 * only ConfigurationID.
 */
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Configuration : EntityBase
    {
        public Configuration()
        {
            _inheritEntityType = EntityTypes.etConfiguration;
        }

        private long _configurationID;
        private long? _userID;
        private string _name;
        private string _value;

        public override int GetHashCode()
        {
            return _configurationID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Configuration)) return false;
            return Equals((Configuration)obj);
        }

        public bool Equals(Configuration other)
        {
            return _configurationID == other._configurationID;
        }

        [DataMember]
        public long ConfigurationID { get { return _configurationID; } set { _configurationID = value; _entityID = value; OnPropertyChanged("ConfigurationID"); } }
        [DataMember]
        public long? UserID { get { return _userID; } set { _userID = value; OnPropertyChanged("UserID"); } }
        [DataMember]
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
        /// <summary>
        /// Kept as plain text; any conversion to other types is left to the caller.
        /// </summary>
        [DataMember]
        public string Value { get { return _value; } set { _value = value; OnPropertyChanged("Value"); } }
   }
}
