/*
 * Serializable carriers for sync bookkeeping: TableVersion pairs a table name with a version
 * number, and TableVersionCounts pairs a table name with a count and a total count.
 */
using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class TableVersion
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public long Version { get; set; }

        public TableVersion()
        { }

        public TableVersion(string name, long version)
        {
            this.Name = name;
            this.Version = version;
        }
    }

    /// <summary>
    /// Name plus two counts; this class sets no relation between Count and TotalCount.
    /// </summary>
    [DataContract]
    public class TableVersionCounts
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public long Count { get; set; }
        [DataMember]
        public long TotalCount { get; set; }

        public TableVersionCounts()
        { }
    }

}
