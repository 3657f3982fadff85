namespace PSConnector.AlbeVoSecureService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AlbeVoSecureServiceClient : System.ServiceModel.ClientBase<AlbeVoSecureService>, AlbeVoSecureService {
        public AlbeVoSecureServiceClient() {
        }
        
        public AlbeVoSecureServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AlbeVoSecureServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        
        public AlbeVoSecureServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        
        public AlbeVoSecureServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string RequestAuthenticationToken() {
            return base.Channel.RequestAuthenticationToken();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTasksResponse AlbeVoSecureService.GetTasks(GetTasksRequest request) {
            return base.Channel.GetTasks(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTasks(string[] taskCodes, string[] fieldCodes) {
            PSConnector.AlbeVoSecureService.GetTasksRequest inValue = new PSConnector.AlbeVoSecureService.GetTasksRequest();
            inValue.taskCodes = taskCodes;
            inValue.fieldCodes = fieldCodes;
            PSConnector.AlbeVoSecureService.GetTasksResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTasks(inValue);
            return retVal.GetTasksResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTaskHistoriesResponse AlbeVoSecureService.GetTaskHistories(GetTaskHistoriesRequest request) {
            return base.Channel.GetTaskHistories(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTaskHistories(string taskCode, string[] fields) {
            PSConnector.AlbeVoSecureService.GetTaskHistoriesRequest inValue = new PSConnector.AlbeVoSecureService.GetTaskHistoriesRequest();
            inValue.taskCode = taskCode;
            inValue.fields = fields;
            PSConnector.AlbeVoSecureService.GetTaskHistoriesResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTaskHistories(inValue);
            return retVal.GetTaskHistoriesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUpdatedTasksResponse AlbeVoSecureService.GetUpdatedTasks(GetUpdatedTasksRequest request) {
            return base.Channel.GetUpdatedTasks(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetUpdatedTasks(string[] taskCodes, string[] fieldCodes, System.DateTime[] lastUpdatedDates) {
            PSConnector.AlbeVoSecureService.GetUpdatedTasksRequest inValue = new PSConnector.AlbeVoSecureService.GetUpdatedTasksRequest();
            inValue.taskCodes = taskCodes;
            inValue.fieldCodes = fieldCodes;
            inValue.lastUpdatedDates = lastUpdatedDates;
            PSConnector.AlbeVoSecureService.GetUpdatedTasksResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetUpdatedTasks(inValue);
            return retVal.GetUpdatedTasksResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTopicTasksResponse AlbeVoSecureService.GetTopicTasks(GetTopicTasksRequest request) {
            return base.Channel.GetTopicTasks(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTopicTasks(string topicCode, string[] fieldCodes, PSConnector.AlbeVoSecureService.FilterField[] filter) {
            PSConnector.AlbeVoSecureService.GetTopicTasksRequest inValue = new PSConnector.AlbeVoSecureService.GetTopicTasksRequest();
            inValue.topicCode = topicCode;
            inValue.fieldCodes = fieldCodes;
            inValue.filter = filter;
            PSConnector.AlbeVoSecureService.GetTopicTasksResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTopicTasks(inValue);
            return retVal.GetTopicTasksResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTopicUpdatedTasksResponse AlbeVoSecureService.GetTopicUpdatedTasks(GetTopicUpdatedTasksRequest request) {
            return base.Channel.GetTopicUpdatedTasks(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTopicUpdatedTasks(string topicCode, string[] fieldCodes, System.DateTime lastUpdatedDate) {
            PSConnector.AlbeVoSecureService.GetTopicUpdatedTasksRequest inValue = new PSConnector.AlbeVoSecureService.GetTopicUpdatedTasksRequest();
            inValue.topicCode = topicCode;
            inValue.fieldCodes = fieldCodes;
            inValue.lastUpdatedDate = lastUpdatedDate;
            PSConnector.AlbeVoSecureService.GetTopicUpdatedTasksResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTopicUpdatedTasks(inValue);
            return retVal.GetTopicUpdatedTasksResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTaskHierarchyResponse AlbeVoSecureService.GetTaskHierarchy(GetTaskHierarchyRequest request) {
            return base.Channel.GetTaskHierarchy(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTaskHierarchy(string taskCode, string[] fieldCodes, int levels, bool navigateUp, PSConnector.AlbeVoSecureService.FilterField[] filter) {
            PSConnector.AlbeVoSecureService.GetTaskHierarchyRequest inValue = new PSConnector.AlbeVoSecureService.GetTaskHierarchyRequest();
            inValue.taskCode = taskCode;
            inValue.fieldCodes = fieldCodes;
            inValue.levels = levels;
            inValue.navigateUp = navigateUp;
            inValue.filter = filter;
            PSConnector.AlbeVoSecureService.GetTaskHierarchyResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTaskHierarchy(inValue);
            return retVal.GetTaskHierarchyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTasksFromHierarchyResponse AlbeVoSecureService.GetTasksFromHierarchy(GetTasksFromHierarchyRequest request) {
            return base.Channel.GetTasksFromHierarchy(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTasksFromHierarchy(string taskCode, string[] fieldCodes, int levels, bool navigateUp, PSConnector.AlbeVoSecureService.FilterField[] filter) {
            PSConnector.AlbeVoSecureService.GetTasksFromHierarchyRequest inValue = new PSConnector.AlbeVoSecureService.GetTasksFromHierarchyRequest();
            inValue.taskCode = taskCode;
            inValue.fieldCodes = fieldCodes;
            inValue.levels = levels;
            inValue.navigateUp = navigateUp;
            inValue.filter = filter;
            PSConnector.AlbeVoSecureService.GetTasksFromHierarchyResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTasksFromHierarchy(inValue);
            return retVal.GetTasksFromHierarchyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveTasksResponse AlbeVoSecureService.SaveTasks(SaveTasksRequest request) {
            return base.Channel.SaveTasks(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] SaveTasks(PSConnector.AlbeVoSecureService.Field[][] taskFields, string globalReplyText, string onBehalfContributor, bool emailNotificaton) {
            PSConnector.AlbeVoSecureService.SaveTasksRequest inValue = new PSConnector.AlbeVoSecureService.SaveTasksRequest();
            inValue.taskFields = taskFields;
            inValue.globalReplyText = globalReplyText;
            inValue.onBehalfContributor = onBehalfContributor;
            inValue.emailNotificaton = emailNotificaton;
            PSConnector.AlbeVoSecureService.SaveTasksResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).SaveTasks(inValue);
            return retVal.SaveTasksResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTopicsResponse AlbeVoSecureService.GetTopics(GetTopicsRequest request) {
            return base.Channel.GetTopics(request);
        }
        
        public PSConnector.AlbeVoSecureService.Field[][] GetTopics(string[] topicCodes, string[] fieldCodes, PSConnector.AlbeVoSecureService.FilterField[] filters) {
            PSConnector.AlbeVoSecureService.GetTopicsRequest inValue = new PSConnector.AlbeVoSecureService.GetTopicsRequest();
            inValue.topicCodes = topicCodes;
            inValue.fieldCodes = fieldCodes;
            inValue.filters = filters;
            PSConnector.AlbeVoSecureService.GetTopicsResponse retVal = ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).GetTopics(inValue);
            return retVal.GetTopicsResult;
        }
        
        public void CreateTopic(PSConnector.AlbeVoSecureService.Topic topic) {
            base.Channel.CreateTopic(topic);
        }
        
        public int InitUpload(string taskCode, string fileName, bool isFastView, int documentVersion) {
            return base.Channel.InitUpload(taskCode, fileName, isFastView, documentVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadDataResponse AlbeVoSecureService.UploadData(UploadDataRequest request) {
            return base.Channel.UploadData(request);
        }
        
        public void UploadData(string taskCode, string fileName, byte[] file, bool isFastView, int documentVersion) {
            PSConnector.AlbeVoSecureService.UploadDataRequest inValue = new PSConnector.AlbeVoSecureService.UploadDataRequest();
            inValue.taskCode = taskCode;
            inValue.fileName = fileName;
            inValue.file = file;
            inValue.isFastView = isFastView;
            inValue.documentVersion = documentVersion;
            ((PSConnector.AlbeVoSecureService.AlbeVoSecureService)(this)).UploadData(inValue);
        }
        
        public void CancelUpload(string taskCode, string fileName, bool isFastView, int documentVersion) {
            base.Channel.CancelUpload(taskCode, fileName, isFastView, documentVersion);
        }
        
        public string[] SaveWorkTrayList(int workTrayID, string[] taskCodes) {
            return base.Channel.SaveWorkTrayList(workTrayID, taskCodes);
        }
        
        public string[] AddTaskToWorkTray(int workTrayID, string taskCode) {
            return base.Channel.AddTaskToWorkTray(workTrayID, taskCode);
        }
        
        public string[] AddTasksToWorkTray(int workTrayID, string[] taskCodes) {
            return base.Channel.AddTasksToWorkTray(workTrayID, taskCodes);
        }
        
        public string[] CopyFromWorkTrayToAlbeVoClipboard(int workTrayID, string[] taskCodes) {
            return base.Channel.CopyFromWorkTrayToAlbeVoClipboard(workTrayID, taskCodes);
        }
        
        public string[] CutFromWorkTrayToAlbeVoClipboard(int workTrayID, string[] taskCodes) {
            return base.Channel.CutFromWorkTrayToAlbeVoClipboard(workTrayID, taskCodes);
        }
        
        public string[] PasteIntoWorkTrayFromAlbeVoClipboard(int workTrayID) {
            return base.Channel.PasteIntoWorkTrayFromAlbeVoClipboard(workTrayID);
        }
        
        public PSConnector.AlbeVoSecureService.CustomFieldDescriptionWrapper[] GetCustomFieldDescriptionsByCode(string[] fieldCodes) {
            return base.Channel.GetCustomFieldDescriptionsByCode(fieldCodes);
        }
        
        public PSConnector.AlbeVoSecureService.CustomFieldDescriptionWrapper[] GetCustomFieldDescriptionsByTopic(string[] topicCodes) {
            return base.Channel.GetCustomFieldDescriptionsByTopic(topicCodes);
        }
        
        public void CreateCustomField(PSConnector.AlbeVoSecureService.CustomFieldDescriptionWrapper field) {
            base.Channel.CreateCustomField(field);
        }
        
        public void UpdateCustomField(PSConnector.AlbeVoSecureService.CustomFieldDescriptionWrapper field) {
            base.Channel.UpdateCustomField(field);
        }
        
        public void DeleteCustomField(string topicCode, string fieldCode) {
            base.Channel.DeleteCustomField(topicCode, fieldCode);
        }
        
        public void RestoreCustomField(string topicCode, string fieldCode) {
            base.Channel.RestoreCustomField(topicCode, fieldCode);
        }
        
        public void DeleteCustomFieldHistory(string topicCode, string fieldCode) {
            base.Channel.DeleteCustomFieldHistory(topicCode, fieldCode);
        }
        
        public PSConnector.AlbeVoSecureService.CustomFieldExistenceStatus CustomFieldCreationValidation(PSConnector.AlbeVoSecureService.CustomFieldDescriptionWrapper field) {
            return base.Channel.CustomFieldCreationValidation(field);
        }
        
        public int[] GetAlbeVoServerVersion() {
            return base.Channel.GetAlbeVoServerVersion();
        }
    }
}
