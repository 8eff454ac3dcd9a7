/*
 * A node in a category tree that holds child categories and assets. The parent is stored as a
 * nullable ParentID, and the parent object is loaded on demand through Common.DatabaseHelper and
 * cached while its ID still matches. CategoryPath walks that parent chain to build a display path,
 * TreeChildren merges categories and assets into one list for display, and ChildrenChanged clears
 * cached parents down the whole subtree before raising notifications. IsExpanded is written
 * through to the database helper, while IsExpandedLocal and IsSelected live only in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Category : EntityBase
    {
        public Category()
        {
            _inheritEntityType = EntityTypes.etCategory;
            _children = new List<Category>();
            _assets = new List<Asset>();
            _description = "";
            _name = "";
            _parentCategory = null;
        }

		/// <summary>
		/// Deep copy: child categories are copied recursively and assets through the Asset copy
		/// constructor. The cached parent is reset, so the copy reloads it from ParentID on first
		/// use. Expansion flags are copied through the fields, so copying does not write IsExpanded
		/// to the database.
		/// </summary>
		public Category(Category node) : base (node)
		{
			_categoryID = node._categoryID;
			_parentID = node._parentID;
			_name = node._name;
			_description = node._description;
            _isExpanded = node._isExpanded;
            _isExpandedLocal = node._isExpandedLocal;
            _isSelected = node._isSelected;
            _parentCategory = null;

            _children = new List<Category>();
            foreach(Category cp in node._children)
            {
                _children.Add(new Category(cp));
            }

            _assets = new List<Asset>();
            if (node._assets != null)
            {
                foreach (Asset a in node._assets)
                {
                    _assets.Add(new Asset(a));
                }
            }
        }

        /// <summary>
        /// Hash and equality use only CategoryID.
        /// </summary>
        public override int GetHashCode()
        {
            return _categoryID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Category)) return false;
            return Equals((Category)obj);
        }

        public bool Equals(Category other)
        {
            return _categoryID == other._categoryID;
        }

        private long _categoryID;
        /// <summary>
        /// Null means a root category with no parent.
        /// </summary>
        private long? _parentID;
        private Category _parentCategory;
		private string _name;
		private string _description;
        private List<Category> _children;
        private List<Asset> _assets;
        private bool _isExpanded;
        private bool _isExpandedLocal;
        private bool _isSelected;

        [DataMember]
        public long CategoryID { get { return _categoryID; } set { _categoryID = value; _entityID = value; OnPropertyChanged("CategoryID"); } }
        /// <summary>
        /// Also raises ParentCategory, because that getter compares its cache with this ID and
        /// reloads on the next read.
        /// </summary>
        [DataMember]
        public long? ParentID { get { return _parentID; } set { _parentID = value; OnPropertyChanged("ParentID"); OnPropertyChanged("ParentCategory"); } }
        [DataMember]
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
        [DataMember]
        public string Description { get { return _description; } set { _description = value; OnPropertyChanged("Description"); } }
        /// <summary>
        /// DataContract deserialization does not run constructors, which is why this getter and the
        /// Assets getter recreate a missing list.
        /// </summary>
        [DataMember]
        public List<Category> Children { get { if (_children == null) { _children = new List<Category>(); } return _children; } set { _children = value; OnPropertyChanged("Children"); } }
        [XmlIgnore, IgnoreDataMember]
        public List<Asset> Assets { get { if (_assets == null) { _assets = new List<Asset>(); } return _assets; } set { _assets = value; OnPropertyChanged("Assets"); } }
        /// <summary>
        /// Builds a new list on each read with the categories first and then the assets: 2 children
        /// and 3 assets give 5 items, the categories at positions 0 and 1. The getters never return
        /// null, so the null checks always pass.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public List<object> TreeChildren
        {
            get
            {
                    var lst = new List<object>();
                    if (this.Children != null)
                        lst.AddRange(this.Children.ToList());
                    
                    if (this.Assets != null)
                        lst.AddRange(this.Assets.ToList());
                    return lst;
            }
        }

        /// <summary>
        /// Walks the subtree depth first, clearing the cached parent of this category and of every
        /// descendant and having each asset clear its cached parent category, then raises the
        /// notifications so bound views re-read children, tree items and path.
        /// </summary>
        public void ChildrenChanged()
        {
            this._parentCategory = null;
            if (this.Children != null)
                foreach (var c in this.Children)
                    c.ChildrenChanged();
            
            if (this.Assets != null)
                foreach (var a in this.Assets)
                    a.ClearParentCategory();
            
            OnPropertyChanged("Children");
            OnPropertyChanged("Assets");
            OnPropertyChanged("TreeChildren");
            OnPropertyChanged("CategoryPath");
        }


        /// <summary>
        /// The setter stores the new state through the database helper when one is assigned and
        /// only changes the field when none is; the notification is raised either way.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                if (Common.DatabaseHelper != null)
                {
                    Common.DatabaseHelper.StoreCategoryIsExpanded(this.CategoryID, _isExpanded);
                }
                OnPropertyChanged("IsExpanded");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public bool IsExpandedLocal
        {
            get
            {
                return _isExpandedLocal;
            }
            set
            {
                _isExpandedLocal = value;
                OnPropertyChanged("IsExpandedLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Reloads when nothing is cached or the cached category's ID differs from ParentID; after
        /// ParentID changes from 5 to 7, the cached category 5 is replaced by GetCategory(7).
        /// Common.DatabaseHelper must be assigned for a load. The setter only writes ParentID, so
        /// the next read loads the parent from the database.
        /// </summary>
        [IgnoreDataMember]
        public Category ParentCategory { 
            get {
                if(_parentID.HasValue == false)
                {
                    return null;
                }
                else
                {
                    if(_parentCategory == null || _parentCategory.CategoryID != _parentID)
                    {
                        _parentCategory = Common.DatabaseHelper.GetCategory((long)_parentID);
                    }
                    return _parentCategory;
                }
            }
            set 
            { 
                if(value == null)
                {
                    ParentID = null;
                    return;
                }
                else
                {
                    ParentID = value.CategoryID;
                }
            }
        }

        /// <summary>
        /// Prefixes each ancestor's name with " / ": a category "Drills" under "Tools" under
        /// "Workshop" gives "Workshop / Tools / Drills". idList stops the walk at the first
        /// repeated ancestor ID so a cycle ends; this category's own ID is not in the list, so if
        /// it shows up as its own ancestor its name is added once more before the repeat stops the
        /// walk.
        /// </summary>
        [IgnoreDataMember]
        public string CategoryPath
        {
            get
            {
                string result = Name;
                List<long> idList = new List<long>();
                Category p = ParentCategory;
                while (p != null)
                {
                    if (idList.Contains(p.CategoryID))
                    {
                        // loop in category tree!
                        break;
                    }
                    else
                    {
                        result = p.Name + " / " + result;
                        idList.Add(p.CategoryID);
                    }
                    p = p.ParentCategory;
                }
                return result;
            }
        }
    }
}
