using System;
using System.Xml.Serialization;

namespace PELLERIX.Maps     //serialization class for GPX 1.1
{                               
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class boundsType {
		
		private decimal minlatField;
		
		private decimal minlonField;
		
		private decimal maxlatField;
		
		private decimal maxlonField;                                             
		                                             
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal minlat {
			get {
				return this.minlatField;
			}
			set {
				this.minlatField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal minlon {
			get {
				return this.minlonField;
			}
			set {
				this.minlonField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal maxlat {
			get {
				return this.maxlatField;
			}
			set {
				this.maxlatField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal maxlon {
			get {
				return this.maxlonField;
			}
			set {
				this.maxlonField = value;
			}
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class copyrightType {
		private string yearField;
		
		private string licenseField;
		
		private string authorField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="gYear")]
		public string year {
			get {
				return this.yearField;
			}
			set {
				this.yearField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
		public string license {
			get {
				return this.licenseField;
			}
			set {
				this.licenseField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string author {
			get {
				return this.authorField;
			}
			set {
				this.authorField = value;
			}
		}
	}
}
