namespace PSConnector.AlbeVoService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://psteamwcf/", ConfigurationName="AlbeVoService.AlbeVoService", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface AlbeVoService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoService/UploadFile", ReplyAction="http://psteamwcf/AlbeVoService/UploadFileResponse")]
        PSConnector.AlbeVoService.UploadFileResponseMessage UploadFile(PSConnector.AlbeVoService.UploadFileRequestMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoService/GetUploadProgress", ReplyAction="http://psteamwcf/AlbeVoService/GetUploadProgressResponse")]
        PSConnector.AlbeVoService.GetUploadProgressResponseMessage GetUploadProgress(PSConnector.AlbeVoService.GetUploadProgressRequestMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoService/CancelUpload", ReplyAction="http://psteamwcf/AlbeVoService/CancelUploadResponse")]
        PSConnector.AlbeVoService.CancelUploadResponseMessage CancelUpload(PSConnector.AlbeVoService.CancelUploadRequestMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://psteamwcf/AlbeVoService/DownloadFile", ReplyAction="http://psteamwcf/AlbeVoService/DownloadFileResponse")]
        PSConnector.AlbeVoService.DownloadFileResponseMessage DownloadFile(PSConnector.AlbeVoService.DownloadFileRequestMessage request);
    }
}
