/*
 * A data contract that adds no members to EntityBase.
 */
using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class User : EntityBase
    {
    }
}
