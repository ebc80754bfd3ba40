namespace CalErr.CalBugs {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://errors.vendor.example/WebServices")]
    public class TakeErrorReportRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string errorInfo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string subject;
        
        public TakeErrorReportRequestBody() {
        }
        
        public TakeErrorReportRequestBody(string errorInfo, string subject) {
            this.errorInfo = errorInfo;
            this.subject = subject;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://errors.vendor.example/WebServices", ConfigurationName="CalBugs.ErrorReportingSoap")]
    public interface ErrorReportingSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://errors.vendor.example/WebServices/TakeErrorReport", ReplyAction="*")]
        TakeErrorReportResponse TakeErrorReport(TakeErrorReportRequest request);
    }
}
