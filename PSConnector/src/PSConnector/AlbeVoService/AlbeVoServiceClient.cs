namespace PSConnector.AlbeVoService {
    using System.IO;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AlbeVoServiceClient : System.ServiceModel.ClientBase<AlbeVoService>, AlbeVoService {
        
        public AlbeVoServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadFileResponseMessage AlbeVoService.UploadFile(UploadFileRequestMessage request) {
            return base.Channel.UploadFile(request);
        }
        
        /// <returns>The number of bytes the server holds for the file after this call.</returns>
        public long UploadFile(int documentVersion, string fileName, string refID, long fileSize, string taskCode, string token, Stream fileData) {
            UploadFileRequestMessage inValue = new UploadFileRequestMessage();
            inValue.DocumentVersion = documentVersion;
            inValue.FileName = fileName;
            inValue.RefID = refID;
            inValue.FileSize = fileSize;
            inValue.TaskCode = taskCode;
            inValue.Token = token;
            inValue.FileData = fileData;
            UploadFileResponseMessage retVal = ((AlbeVoService)(this)).UploadFile(inValue);
            return retVal.BytesStored;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUploadProgressResponseMessage AlbeVoService.GetUploadProgress(GetUploadProgressRequestMessage request) {
            return base.Channel.GetUploadProgress(request);
        }
        
        /// <returns>The number of bytes the server already holds for the file.</returns>
        public long GetUploadProgress(int documentVersion, string fileName, string refID, string taskCode, string token) {
            GetUploadProgressRequestMessage inValue = new GetUploadProgressRequestMessage();
            inValue.DocumentVersion = documentVersion;
            inValue.FileName = fileName;
            inValue.RefID = refID;
            inValue.TaskCode = taskCode;
            inValue.Token = token;
            GetUploadProgressResponseMessage retVal = ((AlbeVoService)(this)).GetUploadProgress(inValue);
            return retVal.BytesStored;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CancelUploadResponseMessage AlbeVoService.CancelUpload(CancelUploadRequestMessage request) {
            return base.Channel.CancelUpload(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadFileResponseMessage AlbeVoService.DownloadFile(DownloadFileRequestMessage request) {
            return base.Channel.DownloadFile(request);
        }
        
        /// <returns>The whole size of the file; FileData streams it from offset on.</returns>
        public long DownloadFile(bool isFastView, string fileName, long offset, string taskCode, string token, int version, out Stream fileData) {
            DownloadFileRequestMessage inValue = new DownloadFileRequestMessage();
            inValue.IsFastView = isFastView;
            inValue.FileName = fileName;
            inValue.Offset = offset;
            inValue.TaskCode = taskCode;
            inValue.Token = token;
            inValue.Version = version;
            DownloadFileResponseMessage retVal = ((AlbeVoService)(this)).DownloadFile(inValue);
            fileData = retVal.FileData;
            return retVal.FileSize;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UploadFileRequestMessage {
        [MessageHeader(Namespace="http://psteamwcf/")] public int DocumentVersion;
        [MessageHeader(Namespace="http://psteamwcf/")] public string FileName;
        [MessageHeader(Namespace="http://psteamwcf/")] public string RefID;
        [MessageHeader(Namespace="http://psteamwcf/")] public long FileSize;
        [MessageHeader(Namespace="http://psteamwcf/")] public string TaskCode;
        [MessageHeader(Namespace="http://psteamwcf/")] public string Token;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public Stream FileData;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadFileResponseMessage", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class UploadFileResponseMessage {
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public long BytesStored;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUploadProgressRequestMessage", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetUploadProgressRequestMessage {
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public int DocumentVersion;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=1)] public string FileName;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=2)] public string RefID;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=3)] public string TaskCode;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=4)] public string Token;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUploadProgressResponseMessage", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class GetUploadProgressResponseMessage {
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public long BytesStored;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CancelUploadRequestMessage", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class CancelUploadRequestMessage {
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public int DocumentVersion;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=1)] public string FileName;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=2)] public string RefID;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=3)] public string TaskCode;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=4)] public string Token;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CancelUploadResponseMessage", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class CancelUploadResponseMessage {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadFileRequestMessage", WrapperNamespace="http://psteamwcf/", IsWrapped=true)]
    public class DownloadFileRequestMessage {
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public bool IsFastView;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=1)] public string FileName;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=2)] public long Offset;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=3)] public string TaskCode;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=4)] public string Token;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=5)] public int Version;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class DownloadFileResponseMessage {
        [MessageHeader(Namespace="http://psteamwcf/")] public long FileSize;
        [MessageBodyMember(Namespace="http://psteamwcf/", Order=0)] public Stream FileData;
    }
}
