namespace PSConnector.AlbeVoSecureService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTasks", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTasksRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string[] taskCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTasksResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTasksResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTasksResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTaskHistories", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTaskHistoriesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string taskCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fields;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTaskHistoriesResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTaskHistoriesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTaskHistoriesResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUpdatedTasks", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetUpdatedTasksRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string[] taskCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public System.DateTime[] lastUpdatedDates;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUpdatedTasksResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetUpdatedTasksResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetUpdatedTasksResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTopicTasks", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTopicTasksRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string topicCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public PSConnector.AlbeVoSecureService.FilterField[] filter;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTopicTasksResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTopicTasksResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTopicTasksResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTopicUpdatedTasks", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTopicUpdatedTasksRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string topicCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public System.DateTime lastUpdatedDate;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTopicUpdatedTasksResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTopicUpdatedTasksResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTopicUpdatedTasksResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTaskHierarchy", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTaskHierarchyRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string taskCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public int levels;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=3)]
        public bool navigateUp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=4)]
        public PSConnector.AlbeVoSecureService.FilterField[] filter;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTaskHierarchyResponse", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTaskHierarchyResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfField")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public PSConnector.AlbeVoSecureService.Field[][] GetTaskHierarchyResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTasksFromHierarchy", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetTasksFromHierarchyRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=0)]
        public string taskCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=1)]
        public string[] fieldCodes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=2)]
        public int levels;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=3)]
        public bool navigateUp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://psteamwcf/", Order=4)]
        public PSConnector.AlbeVoSecureService.FilterField[] filter;
    }
}
