/*
 * A plain data contract for license details: customer, expiry date, user and asset limits, and the
 * licensed features. Unlike the other business objects here, its setters raise no change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class LicenseInfo
    {
        #region Member Variables
        private String _customer;
        private DateTime _validUntil;
        private Int32 _userCount;
        private Int32 _assetCount;
        /// <summary>
        /// Starts as an empty list, so Features is non-null unless a caller assigns null.
        /// </summary>
        private List<LicenseFeatures> _features = new List<LicenseFeatures>();
        #endregion

        #region Properties
        [DataMember]
        public String Customer
        {
            get { return _customer; }
            set { _customer = value; }
        }

        [DataMember]
        public DateTime ValidUntil
        {
            get { return _validUntil; }
            set { _validUntil = value; }
        }

        [DataMember]
        public Int32 UserCount
        {
            get { return _userCount; }
            set { _userCount = value; }
        }

        [DataMember]
        public Int32 AssetCount
        {
            get { return _assetCount; }
            set { _assetCount = value; }
        }

        [DataMember]
        public List<LicenseFeatures> Features
        {
            get { return _features; }
            set { _features = value; }
        }
        #endregion
    }
}
