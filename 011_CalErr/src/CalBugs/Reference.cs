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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class TakeErrorReportRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TakeErrorReport", Namespace="https://errors.vendor.example/WebServices", Order=0)]
        public CalErr.CalBugs.TakeErrorReportRequestBody Body;
        
        public TakeErrorReportRequest() {
        }
        
        public TakeErrorReportRequest(CalErr.CalBugs.TakeErrorReportRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class TakeErrorReportResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TakeErrorReportResponse", Namespace="https://errors.vendor.example/WebServices", Order=0)]
        public CalErr.CalBugs.TakeErrorReportResponseBody Body;
        
        public TakeErrorReportResponse() {
        }
        
        public TakeErrorReportResponse(CalErr.CalBugs.TakeErrorReportResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class TakeErrorReportResponseBody {
        
        public TakeErrorReportResponseBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ErrorReportingSoapChannel : CalErr.CalBugs.ErrorReportingSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ErrorReportingSoapClient : System.ServiceModel.ClientBase<CalErr.CalBugs.ErrorReportingSoap>, CalErr.CalBugs.ErrorReportingSoap {
        
        public ErrorReportingSoapClient() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalErr.CalBugs.TakeErrorReportResponse CalErr.CalBugs.ErrorReportingSoap.TakeErrorReport(CalErr.CalBugs.TakeErrorReportRequest request) {
            return base.Channel.TakeErrorReport(request);
        }
        
        public void TakeErrorReport(string errorInfo, string subject) {
            CalErr.CalBugs.TakeErrorReportRequest inValue = new CalErr.CalBugs.TakeErrorReportRequest();
            inValue.Body = new CalErr.CalBugs.TakeErrorReportRequestBody(errorInfo, subject);
            ((CalErr.CalBugs.ErrorReportingSoap)(this)).TakeErrorReport(inValue);
        }
    }
}
