namespace UpdateService {
    using System.Runtime.Serialization;
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getUpdate2RequestBody", Namespace="http://updates.example/UpdateService")]
    internal class getUpdate2RequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string guid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string version;
        
        public getUpdate2RequestBody() {
        }
        
        public getUpdate2RequestBody(string guid, string version) {
            this.guid = guid;
            this.version = version;
        }
    }
}
