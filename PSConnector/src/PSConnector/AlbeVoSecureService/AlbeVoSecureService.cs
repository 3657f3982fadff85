namespace PSConnector.AlbeVoSecureService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psteamwcf/")]
    public enum TopicType {
        
        /// <remarks/>
        Task,
        
        /// <remarks/>
        Meeting,
        
        /// <remarks/>
        SupplyChain,
        
        /// <remarks/>
        Project,
        
        /// <remarks/>
        Document,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://psteamwcf/", ConfigurationName="AlbeVoSecureService.AlbeVoSecureService", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface AlbeVoSecureService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/RequestAuthenticationToken", ReplyAction="http://psteamwcf/AlbeVoSecureService/RequestAuthenticationTokenResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string RequestAuthenticationToken();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTasks", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTasksResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTasksResponse GetTasks(GetTasksRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTaskHistories", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTaskHistoriesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTaskHistoriesResponse GetTaskHistories(GetTaskHistoriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetUpdatedTasks", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetUpdatedTasksResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetUpdatedTasksResponse GetUpdatedTasks(GetUpdatedTasksRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTopicTasks", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTopicTasksResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTopicTasksResponse GetTopicTasks(GetTopicTasksRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTopicUpdatedTasks", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTopicUpdatedTasksResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTopicUpdatedTasksResponse GetTopicUpdatedTasks(GetTopicUpdatedTasksRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTaskHierarchy", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTaskHierarchyResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTaskHierarchyResponse GetTaskHierarchy(GetTaskHierarchyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTasksFromHierarchy", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTasksFromHierarchyResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTasksFromHierarchyResponse GetTasksFromHierarchy(GetTasksFromHierarchyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/SaveTasks", ReplyAction="http://psteamwcf/AlbeVoSecureService/SaveTasksResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SaveTasksResponse SaveTasks(SaveTasksRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetTopics", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetTopicsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetTopicsResponse GetTopics(GetTopicsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/CreateTopic", ReplyAction="http://psteamwcf/AlbeVoSecureService/CreateTopicResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void CreateTopic(Topic topic);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/InitUpload", ReplyAction="http://psteamwcf/AlbeVoSecureService/InitUploadResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        int InitUpload(string taskCode, string fileName, bool isFastView, int documentVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/UploadData", ReplyAction="http://psteamwcf/AlbeVoSecureService/UploadDataResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        UploadDataResponse UploadData(UploadDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/CancelUpload", ReplyAction="http://psteamwcf/AlbeVoSecureService/CancelUploadResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void CancelUpload(string taskCode, string fileName, bool isFastView, int documentVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/SaveWorkTrayList", ReplyAction="http://psteamwcf/AlbeVoSecureService/SaveWorkTrayListResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string[] SaveWorkTrayList(int workTrayID, string[] taskCodes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/AddTaskToWorkTray", ReplyAction="http://psteamwcf/AlbeVoSecureService/AddTaskToWorkTrayResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string[] AddTaskToWorkTray(int workTrayID, string taskCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/AddTasksToWorkTray", ReplyAction="http://psteamwcf/AlbeVoSecureService/AddTasksToWorkTrayResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string[] AddTasksToWorkTray(int workTrayID, string[] taskCodes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/CopyFromWorkTrayToAlbeVoClipboard", ReplyAction="http://psteamwcf/AlbeVoSecureService/CopyFromWorkTrayToAlbeVoClipboardResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string[] CopyFromWorkTrayToAlbeVoClipboard(int workTrayID, string[] taskCodes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/CutFromWorkTrayToAlbeVoClipboard", ReplyAction="http://psteamwcf/AlbeVoSecureService/CutFromWorkTrayToAlbeVoClipboardResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string[] CutFromWorkTrayToAlbeVoClipboard(int workTrayID, string[] taskCodes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/PasteIntoWorkTrayFromAlbeVoClipboard", ReplyAction="http://psteamwcf/AlbeVoSecureService/PasteIntoWorkTrayFromAlbeVoClipboardResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string[] PasteIntoWorkTrayFromAlbeVoClipboard(int workTrayID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetCustomFieldDescriptionsByCode", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetCustomFieldDescriptionsByCodeResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        CustomFieldDescriptionWrapper[] GetCustomFieldDescriptionsByCode(string[] fieldCodes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetCustomFieldDescriptionsByTopic", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetCustomFieldDescriptionsByTopicResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        CustomFieldDescriptionWrapper[] GetCustomFieldDescriptionsByTopic(string[] topicCodes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/CreateCustomField", ReplyAction="http://psteamwcf/AlbeVoSecureService/CreateCustomFieldResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void CreateCustomField(CustomFieldDescriptionWrapper field);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/UpdateCustomField", ReplyAction="http://psteamwcf/AlbeVoSecureService/UpdateCustomFieldResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void UpdateCustomField(CustomFieldDescriptionWrapper field);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/DeleteCustomField", ReplyAction="http://psteamwcf/AlbeVoSecureService/DeleteCustomFieldResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void DeleteCustomField(string topicCode, string fieldCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/RestoreCustomField", ReplyAction="http://psteamwcf/AlbeVoSecureService/RestoreCustomFieldResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void RestoreCustomField(string topicCode, string fieldCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/DeleteCustomFieldHistory", ReplyAction="http://psteamwcf/AlbeVoSecureService/DeleteCustomFieldHistoryResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void DeleteCustomFieldHistory(string topicCode, string fieldCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/CustomFieldCreationValidation", ReplyAction="http://psteamwcf/AlbeVoSecureService/CustomFieldCreationValidationResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        CustomFieldExistenceStatus CustomFieldCreationValidation(CustomFieldDescriptionWrapper field);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoSecureService/GetAlbeVoServerVersion", ReplyAction="http://psteamwcf/AlbeVoSecureService/GetAlbeVoServerVersionResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Field[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FastViewUploadDocument[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AttachmentFile[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        int[] GetAlbeVoServerVersion();
    }
}
