using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Address stored with its delivery; copied by value.
    /// </summary>
    [DataContract]
    public class Address : NotifyBase
    {
        public Address()
        {
        }

        public Address(Address a)
        {
        }
    }
}
