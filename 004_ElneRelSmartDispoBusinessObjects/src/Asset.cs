using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Asset held by a category; its parent category is loaded lazily from CategoryID.
    /// </summary>
    [DataContract]
    public class Asset : EntityBase
    {
        private Int64 _assetID;
        private Int64? _categoryID;
        private Category _parentCategory;

        public Asset()
            : base()
        {
        }

        /// <summary>
        /// The cached parent category is not copied and reloads on first access.
        /// </summary>
        public Asset(Asset a)
            : base(a)
        {
            _assetID = a._assetID;
            _categoryID = a._categoryID;
        }

        [DataMember]
        public Int64 AssetID
        {
            get { return _assetID; }
            set
            {
                _assetID = value;
                _entityID = value;
                OnPropertyChanged("AssetID");
            }
        }

        [DataMember]
        public Int64? CategoryID
        {
            get { return _categoryID; }
            set
            {
                _categoryID = value;
                OnPropertyChanged("CategoryID");
                OnPropertyChanged("ParentCategory");
            }
        }

        [IgnoreDataMember]
        public Category ParentCategory
        {
            get
            {
                if (!_categoryID.HasValue)
                    return null;
                if (_parentCategory == null || _parentCategory.CategoryID != _categoryID.Value)
                {
                    _parentCategory = Common.DatabaseHelper.GetCategory(_categoryID.Value);
                }
                return _parentCategory;
            }
        }

        /// <summary>
        /// Drops the cached parent so that it is loaded again after the tree was restructured.
        /// </summary>
        public void ClearParentCategory()
        {
            _parentCategory = null;
            OnPropertyChanged("ParentCategory");
        }
    }
}
