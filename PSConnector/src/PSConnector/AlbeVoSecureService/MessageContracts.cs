namespace PSConnector.AlbeVoSecureService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTasksFromHierarchyResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTasksFromHierarchyResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTasksFromHierarchyResult;
        
        public GetTasksFromHierarchyResponse() {
        }
        
        public GetTasksFromHierarchyResponse(PSConnector.AlbeVoSecureService.Field[][] GetTasksFromHierarchyResult) {
            this.GetTasksFromHierarchyResult = GetTasksFromHierarchyResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SaveTasks", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class SaveTasksRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] taskFields;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string globalReplyText;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public string onBehalfContributor;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=3)]
        public bool emailNotificaton;
        
        public SaveTasksRequest() {
        }
        
        public SaveTasksRequest(PSConnector.AlbeVoSecureService.Field[][] taskFields, string globalReplyText, string onBehalfContributor, bool emailNotificaton) {
            this.taskFields = taskFields;
            this.globalReplyText = globalReplyText;
            this.onBehalfContributor = onBehalfContributor;
            this.emailNotificaton = emailNotificaton;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SaveTasksResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class SaveTasksResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] SaveTasksResult;
        
        public SaveTasksResponse() {
        }
        
        public SaveTasksResponse(PSConnector.AlbeVoSecureService.Field[][] SaveTasksResult) {
            this.SaveTasksResult = SaveTasksResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTopics", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTopicsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string[] topicCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public PSConnector.AlbeVoSecureService.FilterField[] filters;
        
        public GetTopicsRequest() {
        }
        
        public GetTopicsRequest(string[] topicCodes, string[] fieldCodes, PSConnector.AlbeVoSecureService.FilterField[] filters) {
            this.topicCodes = topicCodes;
            this.fieldCodes = fieldCodes;
            this.filters = filters;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTopicsResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTopicsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTopicsResult;
        
        public GetTopicsResponse() {
        }
        
        public GetTopicsResponse(PSConnector.AlbeVoSecureService.Field[][] GetTopicsResult) {
            this.GetTopicsResult = GetTopicsResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadData", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class UploadDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string taskCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string fileName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] file;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=3)]
        public bool isFastView;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=4)]
        public int documentVersion;
        
        public UploadDataRequest() {
        }
        
        public UploadDataRequest(string taskCode, string fileName, byte[] file, bool isFastView, int documentVersion) {
            this.taskCode = taskCode;
            this.fileName = fileName;
            this.file = file;
            this.isFastView = isFastView;
            this.documentVersion = documentVersion;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadDataResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class UploadDataResponse {
        
        public UploadDataResponse() {
        }
    }
}
