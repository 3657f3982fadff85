/*
 * Connects a client to a remote document service through two WCF endpoints built from one base
 * address. The message-secured endpoint takes a user name and password, hands out authentication
 * tokens and answers task and topic queries. The plain streamed MTOM endpoint moves file bytes and
 * receives that token as an argument. Every Call overload first requests a fresh token on the
 * secured client and runs the caller's delegate; on a NeedAuthenticate result it authenticates
 * once more and retries. Clients either come from a session kept in the shared _sessions
 * dictionary, which stays open until CloseSession or Dispose, or are built for one operation and
 * closed afterward. SaveFile and GetFile build on Call to upload or download a document in
 * resumable passes, and static helpers read typed values out of the Field arrays the service
 * returns.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.IO;
using System.Text;
using System.Xml;
using PSConnector.Exceptions;
using System.IdentityModel.Claims;
using System.ServiceModel.Channels;
using PSConnector.Utils;
using System.Text.RegularExpressions;
using PSConnector.AlbeVoSecureService;

namespace PSConnector.AlbeVo
{
    /// <summary>
    /// Represents the main class for working with AlbeVo.
    /// </summary>
    public class AlbeVoConnector : IDisposable
    {
        /// <summary>
        /// Appended to the normalized base address to form the plain and secured service URIs.
        /// InitEndpointAddresses and the EndPoint getter search for these suffixes in a lower-cased
        /// copy of the address, so they only match while they stay lower-case.
        /// </summary>
        const string ENDPOINT_FOOTER_SERVICE = "/webservices/psteamservice.svc";
        const string ENDPOINT_FOOTER_SERVICE_SECURED = "/webservices/psteamsecureservice.svc";

        /// <summary>
        /// MAX_BUFFER_SIZE serves twice: as the plain binding's buffer limit, and as the 65536-byte
        /// chunk GetFile reads from each download stream before writing to the temporary file.
        /// MAX_RECEIVED_MESSAGE_SIZE, at 2000000000, stays just under int.MaxValue (2147483647).
        /// </summary>
        const int MAX_BUFFER_SIZE = 65536;
        const int MAX_BYTES_PER_READ = 4096;
        const int MAX_RECEIVED_MESSAGE_SIZE = 2000000000;
        private bool _enableNotifications;
        private string _userLogin = string.Empty;
        private string _userPassword = string.Empty;
        private string _lastError = string.Empty;
        /// <summary>
        /// _ep holds the base address with its trailing slashes or a recognized service suffix
        /// removed. _epService and _epServiceSecured are that base plus a suffix and are read only
        /// when a client is created, so changing EndPoint affects only clients built afterward.
        /// </summary>
        private string _ep = string.Empty;
        private string _epService = string.Empty;
        private string _epServiceSecured = string.Empty;
        /// <summary>
        /// Set by every Authenticate call that gets a reply from the service. Cleared when EndPoint
        /// is given a different address or UserPassword a different value.
        /// </summary>
        bool _wasAuthenticated = false;
        /// <summary>
        /// Number of download passes that may end without receiving any bytes before GetFile stops
        /// trying; passes that do receive bytes do not use it up.
        /// </summary>
        int _numDownloadTries = 3;
        /// <summary>
        /// Sessions are keyed by their own ID; GetSession and CloseSession take a lock on the
        /// dictionary while reading and changing it.
        /// </summary>
        protected  Dictionary<Guid, AlbeVoConnectorSession> _sessions = new Dictionary<Guid, AlbeVoConnectorSession>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected AlbeVoConnector() : this("http://localhost/albevo")
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_ep"> AlbeVo endpoint
        /// </param>
        protected AlbeVoConnector(string a_ep)
        {
            // Goes through the EndPoint setter, so the address is normalized and both service URIs
            // are built at construction; a null or empty value leaves all three addresses empty.
            EndPoint = a_ep;
        }
        /// <summary>
        /// The main constructor.
        /// </summary>
        /// <param name="a_ep"> AlbeVo endpoint
        /// </param>
        /// <param name="a_userName"> AlbeVo user name
        /// </param>
        /// <param name="a_password"> AlbeVo user password
        /// </param>
        public AlbeVoConnector(string a_ep, string a_userName, string a_password)
        {
            // The user name and password are copied into each secured client when that client is
            // created, not read at call time.
            _userLogin = a_userName;
            _userPassword = a_password;
            EndPoint = a_ep;
        }
        /// <summary>
        /// Resets the last error.
        /// </summary>
        void ResetError()
        {
            _lastError = string.Empty;
        }
        /// <summary>
        /// Inits endpoint addesses for services.
        /// </summary>
        /// <param name="a_ep"> AlbeVo endpoint
        /// </param>
        bool InitEndpointAddresses(string a_ep)
        {
            // A null or empty address changes nothing and returns false; the EndPoint setter
            // ignores the result, so the earlier addresses remain.
            if (!string.IsNullOrEmpty(a_ep))
            {
                if(!a_ep.StartsWith("http:/", StringComparison.OrdinalIgnoreCase) && !a_ep.StartsWith("https:/", StringComparison.OrdinalIgnoreCase)) //в строке не указан протокол http, автоматом принимаем:  
                {
                    int n = 0;
                    //ускоренный поиск повторяющихся символов '/' и '\':
                    foreach (char chr in a_ep)
                    {
                        if (chr != '/' && chr != '\\')
                            break;
                        else
                            n++;
                    }//endforeach(char chr in a_ep)
                    if (n > 2) n = 2;

                    a_ep = "http://".Substring(0, "http://".Length - n) + a_ep;
                }//endif http:\ http:/ <> http://..

                bool bchanged = a_ep.EndsWith("/"); 
                int len = a_ep.Length;

                if (bchanged)
                {
                    //нормализация конечного Endpoint
                    _ep = a_ep;
                    while (len > 0 && bchanged != false)
                    {
                        _ep = a_ep.Substring(0, --len);
                        bchanged = _ep.EndsWith("/");
                    }
                    
                    // When at least one character remains, both URIs are built from the trimmed
                    // base and true is returned. Otherwise control falls through to false, with
                    // _ep left empty.
                    if (len > 0)
                    {
                        this._epService = this._ep + ENDPOINT_FOOTER_SERVICE;
                        this._epServiceSecured = this._ep + ENDPOINT_FOOTER_SERVICE_SECURED;
                        
                        return true;
                    }
                }//ebdif(bchanged)
                else
                {
                    string[] endPoints = new string[] { ENDPOINT_FOOTER_SERVICE, ENDPOINT_FOOTER_SERVICE_SECURED };
                    int ii = -1;
                    //0930443 - необходима поддержка PSConnector разных версий. Поэтому перебираем все возможные
                    int indx = 0;
                    while (ii < 0 && indx < endPoints.Length)
                    {
                        ii = a_ep.ToLower().IndexOf(endPoints[indx++]);
                        if (ii >  -1) break;
                    }

                    if (ii > -1)
                    {
                        _ep = a_ep.Substring(0, ii);
                        this._epService = this._ep + ENDPOINT_FOOTER_SERVICE;
                        this._epServiceSecured = this._ep + ENDPOINT_FOOTER_SERVICE_SECURED;
                        return true;
                    }

                    _ep = a_ep;
                    this._epService = a_ep + ENDPOINT_FOOTER_SERVICE;
                    this._epServiceSecured = a_ep + ENDPOINT_FOOTER_SERVICE_SECURED;
                    return true;
                }//endif(bchanged)               
            }//endif(!string.IsNullOrEmpty(a_ep))

            return false;
        }//endprocedure InitEndpointAddresses
        #region External
        /// <summary>
        /// Gets or sets an indicator of enabled notifications.
        /// </summary>
        /// <value>
        /// Indicator of enabled notifications. 
        /// 1 if the notifications are enabled, 0 otherwise.
        /// </value>
        public bool EnableNotifications
        {
            get
            {
                return _enableNotifications;
            }
            set
            {
                _enableNotifications = value;
            }
        }
        /// <summary>
        /// Gets or sets the AlbeVo endpoint.
        /// </summary>
        /// <value>
        /// The AlbeVo endpoint.
        /// </value>
        public string EndPoint
        {
            get
            {
                if (!string.IsNullOrEmpty(_ep))
                {
                    // Reading EndPoint cuts _ep at the plain service suffix, matched regardless of
                    // case, and writes the shortened value back, so this getter can change the
                    // field.
                    int i = _ep.ToLower().IndexOf(ENDPOINT_FOOTER_SERVICE);
                    if (i > -1)
                    {
                        _ep = _ep.Substring(0, i);
                    }
                }
                return _ep;
            }
            set
            {
                // Compared against the current address before it is replaced. A different host or
                // path clears the authentication flag; a change of scheme or letter case alone
                // does not, because IsSameEndpoint ignores both.
                bool bchanged = !IsSameEndpoint(value);
                if (bchanged)
                    _wasAuthenticated = false;
                InitEndpointAddresses(value);
            }
        }
        /// <summary>
        /// Gets or sets the AlbeVo user name.
        /// </summary>
        /// <value>
        /// The AlbeVo user name.
        /// </value>
        public string UserLogin
        {
            get
            {
                return _userLogin;
            }
            set
            {
                _userLogin = value;
            }
        }
        /// <summary>
        /// Gets or sets the AlbeVo user password.
        /// </summary>
        /// <value>
        /// The AlbeVo user password.
        /// </value>
        public string UserPassword
        {
            get
            {
                return _userPassword;
            }
            set
            {
                // Ordinal, case-sensitive comparison: setting the same password again keeps
                // WasAuthenticated, while any other value clears it. The new password reaches only
                // secured clients created afterward.
                if (string.Compare(_userPassword, value) != 0)
                    _wasAuthenticated = false;
                _userPassword = value;
            }
        }
        /// <summary>
        /// Authenticate overwrites this with the message of any exception it catches; a successful
        /// authentication leaves the previous text in place.
        /// </summary>
        public string LastError
        {
            get
            {
                return _lastError;
            }
            set
            {
                _lastError = value;
            }
        }
        /// <summary>
        /// Gets indicator of authenticated user
        /// </summary>
        /// <value>
        /// Indicator of authenticated user.
        /// 1 if the user was checked, 0 otherwise.
        /// </value>
        public bool WasAuthenticated
        {
            get
            {
                return _wasAuthenticated;
            }
        }
        /// <summary>
        /// Checks AlbeVo connection and authenticity of user credentials.
        /// </summary>
        /// <returns>
        /// Indicator of successfull authenticate.
        /// 1 if authenticate passed, 0 otherwise.
        /// </returns>
        public bool CheckConnection()
        {
            // A throwaway secured client is built with the current credentials and closed right
            // after. The token is discarded; what remains are Authenticate's updates to
            // WasAuthenticated and LastError.
            AlbeVoSecureService.AlbeVoSecureServiceClient serviceSecured = CreateAlbeVoSecureServiceClient();
            string token = Authenticate(serviceSecured);
            ServiceCall<AlbeVoSecureService.AlbeVoSecureService>.Close(serviceSecured);

            return !string.IsNullOrEmpty(token);
        }
        /// <summary>
        /// GetSession returns the stored session or creates one. The session's secured client stays
        /// open after the call because the session owns it.
        /// </summary>
        public bool Call(Guid sessionId, UseServiceSecuredDelegate code)
        {
            AlbeVoConnectorSession session = GetSession(sessionId);
            return Call(session.ServiceSecured, code);
        }
        /// <summary>
        /// Encapsulates AlbeVo service calls for using with Secured service only
        /// <param name="code">
        /// Works with Secured service.
        /// </param>
        /// </summary>
        public bool Call(UseServiceSecuredDelegate code)
        {
            // Unlike the session overloads, this builds its own secured client and closes it
            // afterward, so each call pays for a new client and a fresh authentication.
            AlbeVoSecureService.AlbeVoSecureServiceClient serviceSecured = CreateAlbeVoSecureServiceClient();

            bool bres = Call(serviceSecured, code);

            ServiceCall<AlbeVoSecureService.AlbeVoSecureService>.Close(serviceSecured);

            return bres;
        }

        public bool Call(AlbeVoConnectorSession session, UseServiceSecuredDelegate code)
        {
            return Call(session.ServiceSecured, code);
        }
        /// <summary>
        /// Encapsulates AlbeVo service calls for using with Secured service only
        /// <param name="serviceSecured">
        /// Initialized Secured service proxy object.
        /// </param>
        /// <param name="code">
        /// Works with Secured service.
        /// </param>
        /// </summary>
        protected bool Call(AlbeVoSecureServiceClient serviceSecured, UseServiceSecuredDelegate code)
        {
            // A token is requested before the delegate runs but is not passed to it, since the
            // secured client carries the user name and password itself. The delegate then runs
            // under ServiceCall.Call, and a NeedAuthenticate result triggers one more
            // authentication and one retry. An exception escaping either attempt becomes Failed,
            // and only Failed maps to false.
            bool bres = false;
            if (serviceSecured != null && !string.IsNullOrEmpty(Authenticate(serviceSecured)))
            {
                CallResult callRes = CallResult.Ok;
                try
                {
                    callRes = ServiceCall<AlbeVoSecureService.AlbeVoSecureServiceClient>.Call(serviceSecured,
                                               service =>
                                               {
                                                    code(service); //success - выходим
                                               });


                    // At most one retry; if re-authentication returns no token, the first result
                    // stands.
                    if (callRes == CallResult.NeedAuthenticate && !string.IsNullOrEmpty(Authenticate(serviceSecured)))
                    {
                        callRes = ServiceCall<AlbeVoSecureService.AlbeVoSecureServiceClient>.Call(serviceSecured,
                                                   service =>
                                                   {
                                                        code(service); //success - выходим
                                                   });
                    }//end if (callRes == CallResult.NeedAuthenticate ...
                }
                catch
                {
                    callRes = CallResult.Failed;
                }

                bres = callRes != CallResult.Failed;
            }

            return bres;
        }

        /// <summary>
        /// Encapsulates AlbeVo service calls
        /// <param name="code">
        /// Works with Secured and common services.
        /// </param>
        /// </summary>
        protected bool Call(Guid sessionId, UseServiceDelegate code)
        {
            // GetSession creates a session when sessionId is not found, so a call with an unknown
            // ID still runs, on a newly created session.
            AlbeVoConnectorSession session = GetSession(sessionId);

            return Call(session.ServiceSecured, session.Service, code);
        }
        protected bool Call(AlbeVoConnectorSession session, UseServiceDelegate code)
        {
            return Call(session.ServiceSecured, session.Service, code);
        }
        protected bool Call(UseServiceDelegate code)
        {
            // Both clients exist only for this call and are closed after it, the plain one first.
            AlbeVoSecureServiceClient serviceSecured = CreateAlbeVoSecureServiceClient();
            AlbeVoService.AlbeVoServiceClient service = CreateAlbeVoServiceClient();

            bool bres = Call(serviceSecured, service, code);

            ServiceCall<AlbeVoService.AlbeVoService>.Close(service);
            ServiceCall<AlbeVoSecureService.AlbeVoSecureService>.Close(serviceSecured);

            return bres;
        }

        protected bool Call(AlbeVoSecureServiceClient serviceSecured, AlbeVoService.AlbeVoServiceClient service, UseServiceDelegate code)
        {
            bool bres = false;
            // Both clients are needed. The secured one supplies only the token; the plain one
            // carries the delegate's calls, which take the token as an argument because the plain
            // binding has no security of its own.
            if (serviceSecured != null && service != null)
            {
                string token = Authenticate(serviceSecured);

                if(!string.IsNullOrEmpty(token))
                {
                    CallResult callRes = CallResult.Ok;
                    try
                    {
                        callRes = ServiceCall<AlbeVoService.AlbeVoServiceClient>.Call(service,
                                                   serviceForDelegate =>
                                                   {
                                                        code(serviceForDelegate, token); //success - exit
                                                   });

                        // On NeedAuthenticate a new token is fetched and the delegate runs a
                        // second time with it. If no token comes back, the NeedAuthenticate result
                        // is kept.
                        if (callRes == CallResult.NeedAuthenticate)
                        {
                            token = Authenticate(serviceSecured);
                            if(!string.IsNullOrEmpty(token))
                            {
                                callRes = ServiceCall<AlbeVoService.AlbeVoServiceClient>.Call(service,
                                                           serviceForDelegate =>
                                                           {
                                                                code(service, token); //success - exit
                                                           });
                            }//endif(!string.IsNullOrEmpty(token))
                        }//end if (callRes == CallResult.NeedAuthenticate ...
                    }
                    catch
                    {
                        callRes = CallResult.Failed;
                    }

                    bres = callRes != CallResult.Failed;
                }//endif(!string.IsNullOrEmpty(token))
            }//endif (serviceSecured != null && service != null)

            return bres;
        }//endprocedure Call

        /// <summary>
        /// Checks equality of AlbeVo endpoints.
        /// </summary>
        /// <param name="a_ep">
        /// AlbeVo endpoint.
        /// </param>
        /// <returns>
        /// 1 if a_ep is equal to the current, 0 otherwise.
        /// </returns>
        public bool IsSameEndpoint(string a_ep)
        {
            string s1, s2;

            s1 = EndPoint;
            s2 = a_ep;
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return true;

            if (string.Compare(s2, s1, true) != 0)
            {
                if (s2.ToLower().StartsWith("http://") || s2.ToLower().StartsWith(@"http:\"))
                {
                    s2 = s2.Substring("http://".Length);
                }
                else if (s2.ToLower().StartsWith("https://") || s2.ToLower().StartsWith(@"https:\"))
                {
                    s2 = s2.Substring("https://".Length);
                }
                if (s1.ToLower().StartsWith("http://") || s1.ToLower().StartsWith(@"http:\"))
                {
                    s1 = s1.Substring("http://".Length);
                }
                else if (s1.ToLower().StartsWith("https://") || s1.ToLower().StartsWith(@"https:\"))
                {
                    s1 = s1.Substring("https://".Length);
                }
            }
            return string.Compare(s2, s1, true) == 0;
        }

        /// <summary>
        /// Closes all opened AlbeVo connection sessions.
        /// </summary>
        public virtual void Dispose()
        {
            // Every stored session's Close runs before the dictionary is emptied; later GetSession
            // calls start from an empty dictionary and create new sessions.
            foreach(Guid id in _sessions.Keys)
            {
                _sessions[id].Close();
            }
            _sessions.Clear();
        }
        public AlbeVoConnectorSession GetSession()
        {
            // A new GUID never matches an existing key, so this always creates and stores a fresh
            // session.
            return GetSession(Guid.NewGuid());
        }
        public AlbeVoConnectorSession GetSession(Guid a_id)
        {
            AlbeVoConnectorSession session = null;
            lock(_sessions)
            {
                if (!_sessions.TryGetValue(a_id, out session))
                {
                    // The new session is stored under its own ID, which comes from the session
                    // object and need not equal a_id. Keep the returned session or its ID for
                    // later lookups.
                    session = new AlbeVoConnectorSession(this);
                    _sessions[session.ID] = session;
                }
                return session;
            }
        }
        public void CloseSession(AlbeVoConnectorSession a_session)
        {
            if (a_session != null)
            {
                CloseSession(a_session.ID);
            }
        }
        public bool CloseSession(Guid a_id)
        {
            AlbeVoConnectorSession session = null;
            lock(_sessions)
            {
                // Returns false when no session has that ID, and true after closing and removing
                // it; both steps happen under the lock.
                if(_sessions.TryGetValue(a_id, out session))
                {
                    session.Close();
                    _sessions.Remove(a_id);
                    return true;
                }
                return false;
            }
        }
        internal AlbeVoService.AlbeVoServiceClient CreateAlbeVoServiceClient()
        {
            // Plain binding for bulk data: MTOM encoding with streamed transfer lets file content
            // move as a stream of up to MAX_RECEIVED_MESSAGE_SIZE bytes. It allows five minutes to
            // open or close and ten minutes to send or receive.
            BasicHttpBinding binding = new BasicHttpBinding
            {
                Name = "DefaultEndPoint1",
                CloseTimeout = TimeSpan.FromMinutes(5),
                OpenTimeout = TimeSpan.FromMinutes(5),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                SendTimeout = TimeSpan.FromMinutes(10),
                AllowCookies = false,
                BypassProxyOnLocal = true,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferSize = MAX_BUFFER_SIZE,
                MaxBufferPoolSize = 524288,
                MaxReceivedMessageSize = MAX_RECEIVED_MESSAGE_SIZE,
                MessageEncoding = WSMessageEncoding.Mtom,
                TextEncoding = Encoding.UTF8,
                TransferMode = TransferMode.Streamed,
                UseDefaultWebProxy = true,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxDepth = 32,
                    MaxStringContentLength = 8192,
                    MaxArrayLength = 16384,
                    MaxBytesPerRead = MAX_BYTES_PER_READ,
                    MaxNameTableCharCount = 16384
                }
            };
            // With Mode None no transport or message security is applied, so the credential
            // settings that follow have no effect on this binding; the token passed into each
            // operation identifies the caller.
            binding.Security.Mode = BasicHttpSecurityMode.None;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
            binding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
            binding.Security.Message.AlgorithmSuite = SecurityAlgorithmSuite.Default;

            // The endpoint identity expects the service to identify itself as "localhost". Both
            // client factories use this same DNS identity whatever host the address names.
            Claim dnsClaim = Claim.CreateDnsClaim("localhost");
            EndpointAddress address = new EndpointAddress(new Uri(_epService), EndpointIdentity.CreateIdentity(dnsClaim), new AddressHeader[0]);

            AlbeVoService.AlbeVoServiceClient serviceClient = 
                new AlbeVoService.AlbeVoServiceClient(binding, address);
            return serviceClient;
        }

        internal string Authenticate(AlbeVoSecureServiceClient serviceSecured)
        {
            try
            {
                if (serviceSecured != null)
                {
                    // Each call asks the secured service for a new token, with the user name and
                    // password travelling in the message security header. A non-empty token is
                    // what the Call overloads require before running their delegates.
                    string token = serviceSecured.RequestAuthenticationToken();
                    _wasAuthenticated = !string.IsNullOrEmpty(token);
                    return token;
                }
            }
            catch (MessageSecurityException mex)
            {
                // Both catch blocks only record the message. The caller gets an empty string, and
                // WasAuthenticated keeps whatever value it had before.
                _lastError = mex.Message;
            }
            catch (System.Exception ex)
            {
                _lastError = ex.Message;
            }

            return string.Empty;
        }

        protected internal AlbeVoSecureServiceClient CreateAlbeVoSecureServiceClient()
        {
            // Secured binding: WS-HTTP with message-level security carrying a user name and
            // password, text encoding, and a received-message limit of int.MaxValue.
            WSHttpBinding binding = new WSHttpBinding
            {
                Name = "DefaultEndPoint",
                CloseTimeout = TimeSpan.FromMinutes(5),
                OpenTimeout = TimeSpan.FromMinutes(5),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                SendTimeout = TimeSpan.FromMinutes(10),
                AllowCookies = false,
                BypassProxyOnLocal = false,
                TransactionFlow = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 524288,
                MaxReceivedMessageSize = int.MaxValue,
                MessageEncoding = WSMessageEncoding.Text,
                TextEncoding = Encoding.UTF8,
                UseDefaultWebProxy = true,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxDepth = 32,
                    MaxStringContentLength = 8192,
                    MaxArrayLength = 16384,
                    MaxBytesPerRead = MAX_BYTES_PER_READ,
                    MaxNameTableCharCount = 16384
                }
            };
            // Reliable sessions end up disabled, so the ordering and inactivity settings made just
            // before have no effect while Enabled is false.
            binding.ReliableSession.Ordered = true;
            binding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(10);
            binding.ReliableSession.Enabled = false;
            binding.Security.Mode = SecurityMode.Message;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
            // UserName credentials under message security. The service certificate is obtained by
            // negotiation rather than configured locally, and TripleDesSha256Rsa15 fixes the
            // algorithms. With EstablishSecurityContext false no security context is kept, so each
            // message is secured on its own.
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
            binding.Security.Message.AlgorithmSuite = SecurityAlgorithmSuite.TripleDesSha256Rsa15;
            binding.Security.Message.NegotiateServiceCredential = true;
            binding.Security.Message.EstablishSecurityContext = false;

            Claim dnsClaim = Claim.CreateDnsClaim("localhost");
            EndpointAddress address = new EndpointAddress(new Uri(_epServiceSecured), EndpointIdentity.CreateIdentity(dnsClaim), new AddressHeader[0]);

            AlbeVoSecureServiceClient serviceSecured = 
                new AlbeVoSecureServiceClient(binding, address);

            // The ClientCredentials behavior is matched by exact runtime type, so a derived
            // credentials type would not be found and its validation mode would stay as it was.
            Type type = typeof(ClientCredentials);
            foreach (IEndpointBehavior behavior in serviceSecured.Endpoint.Behaviors)
            {
                if(behavior.GetType() == type)
                {
                    ClientCredentials securityCredentials = (ClientCredentials)behavior;

                    // The server's certificate must chain to a trusted root or be trusted as a
                    // peer (the TrustedPeople store) before the user name and password are sent.
                    securityCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                        X509CertificateValidationMode.PeerOrChainTrust;
                    break;
                }
            }
            // Copied from the fields at this moment; a later change to UserLogin or UserPassword
            // does not reach this client.
            serviceSecured.ClientCredentials.UserName.UserName = _userLogin;
            serviceSecured.ClientCredentials.UserName.Password = _userPassword;
            return serviceSecured;
        }

        /// <summary>
        /// Gets value of AlbeVo record.
        /// </summary>
        /// <param name="a_fields">
        /// AlbeVo records returned by AlbeVo service.
        /// </param>
        /// <param name="a_fieldName">
        /// record name
        /// </param>
        /// <returns>
        /// Value of necessary record
        /// </returns>
        public static object GetFieldValue(Field[] a_fields, string a_fieldName)
        {
            // Searches from the last field to the first and compares lower-cased names. With
            // duplicate names the last one wins, and letter case never matters. A null or empty
            // name, or a null array, gives null.
            if (!string.IsNullOrEmpty(a_fieldName))
            {
                if (a_fields != null)
                {
                    int i = a_fields.Length;
                    string s = a_fieldName.ToLower();
                    while (i-- > 0)
                    {
                        if (string.Compare(s, a_fields[i].Name.ToLower()) == 0)
                        {
                            return a_fields[i].Val;
                        }
                    }
                }
            }
            return null;
        }
        public static T GetFieldValue<T>(Field[] a_fields, string a_fieldName)
        {
            if (!string.IsNullOrEmpty(a_fieldName) && a_fields != null)
            {
                int i = a_fields.Length;
                string s = a_fieldName.ToLower();
                while (i-- > 0)
                {
                    // The value's runtime type must be exactly T: a field holding an int is not
                    // returned for T = byte, and no conversion is tried. A missing or mismatched
                    // field gives default(T), for example 0 for byte, which cannot be told apart
                    // from a stored zero.
                    if (string.Compare(s, a_fields[i].Name.ToLower()) == 0 && a_fields[i].Val != null && a_fields[i].Val.GetType() == typeof(T))
                    {
                        return (T)a_fields[i].Val;
                    }
                }
            }
            return default(T);
        }
        public static T GetFieldValue<T>(Field[] a_fields, string[] a_fieldNameVariants)
        {
            if (a_fieldNameVariants != null && a_fields != null)
            {
                string s;
                int i;
                // Name variants are tried in the order given. The first variant that has a field
                // of type T wins, and within one variant the last matching field wins.
                for (int j = 0; j < a_fieldNameVariants.Length; j++)
                {
                    s = a_fieldNameVariants[j].ToLower();
                    i = a_fields.Length;
                    while (i-- > 0)
                    {
                        if (string.Compare(s, a_fields[i].Name.ToLower()) == 0 && a_fields[i].Val != null && a_fields[i].Val.GetType() == typeof(T))
                        {
                            return (T)a_fields[i].Val;
                        }
                    }
                }
            }
            return default(T);
        }

        public static bool IsEnabled(Field[] a_fields)
        {
            // A missing Status field, or one not stored as a byte, reads as 0 and so counts as
            // enabled; only the values 3 and 5 disable.
            Byte status = AlbeVoConnector.GetFieldValue<Byte>(a_fields, "Status");

            return status != 3 && status != 5;
        }
        /// <summary>
        /// Splits lists
        /// </summary>
        /// <param name="oldList">
        /// The list of existing codes
        /// </param>
        public static void SplitLists(List<string> oldList, List<string> newList, out List<string> addList, out List<string> removeList, string[] filterList)
        {
            // Computes the differences between old and new code lists, ignoring case: addList gets
            // new codes absent from oldList, and removeList gets old codes absent from newList.
            // With filterList, only codes containing '#' whose part before the first '#' equals a
            // filter entry (ignoring case) are considered. Example: old ["A#1","B#2"], new
            // ["a#1","A#3"], filter ["a"]. B#2 is filtered out and a#1 matches A#1, so addList is
            // ["A#3"] and removeList is empty.
            List<string> removeListTmp;
            string[] findOldCodeParts;

            addList = new List<string>();
            removeList = new List<string>();
            // A null oldList leaves both lists empty, whatever newList holds.
            if (oldList != null)
            {
                char[] sep = { '#' };
                //вырожденный случай
                if (newList == null || newList != null && newList.Count == 0)
                {
                    // When newList is null or empty, every old code goes to addList without
                    // filtering, and removeList stays empty.
                    addList.AddRange(oldList);
                    return;
                }

                removeListTmp = new List<string>(oldList.Count);
                List<string> idsWithoutParent = new List<string>();

                if (filterList != null)  //фильтрация по фильтру
                {
                    for (int i = 0; i < oldList.Count; i++)
                    {
                        findOldCodeParts = oldList[i].Split(sep);
                        // Array.Find returns the matching filter string, and the IsNullOrEmpty
                        // test turns that into yes or no, so an empty filter entry never counts as
                        // a match. A code without '#' splits into one part and is never selected.
                        if (findOldCodeParts.Length > 1 && !string.IsNullOrEmpty(Array.Find(filterList, filter => string.Compare(filter.ToLower(), findOldCodeParts[0].ToLower()) == 0)))
                        {
                            removeListTmp.Add(oldList[i]);
                        }
                    }//endfor
                }
                else
                {
                    removeListTmp.AddRange(oldList);
                }//endif (filterList != null)  //фильтрация по фильтру

                for (int i = 0; i < newList.Count; i++)
                {
                    // Find is used for its side effect: the first old code equal to the new one
                    // (ignoring case) is taken out of removeListTmp. What stays there at the end
                    // are the old codes with no counterpart in newList.
                    string s = oldList.Find(oldCode =>
                    {
                        if (string.Compare(newList[i].ToLower(), oldCode.ToLower()) == 0)
                        {
                            removeListTmp.Remove(oldCode);
                            return true;
                        }
                        else
                            return false;
                    });

                    // An unmatched new code is added if it passes the same prefix filter applied
                    // to old codes, or always when there is no filter.
                    if (string.IsNullOrEmpty(s))
                    {
                        if (filterList != null)  //фильтрация по фильтру
                        {
                            string[] newCodeParts = newList[i].Split(sep);
                            if (newCodeParts.Length > 1 && !string.IsNullOrEmpty(Array.Find(filterList, filter => string.Compare(filter.ToLower(), newCodeParts[0].ToLower()) == 0)))
                            {
                                idsWithoutParent.Add(newList[i]);
                            }
                        }
                        else
                        {
                            idsWithoutParent.Add(newList[i]);
                        }
                    }
                }//endfor
                // On this path both out lists are replaced by the working lists, and the empty
                // lists created at the top are dropped.
                addList = idsWithoutParent;
                removeList = removeListTmp;
            }//endif(oldList != null)
        }//endProcedure SplitLists

        public static string GetErrors(Field[] a_fields)
        {
            // Returns the value of the first field whose lower-cased name contains "violation" and
            // whose value is a string, or a string array joined with "\n". A matching field
            // holding another type is passed over and the search goes on. With no such field the
            // result is an empty string.
            if (a_fields != null && a_fields.Length > 0)
            {
                for (int i = 0; i < a_fields.Length; i++)
                {
                    // Lower-casing the name makes the match independent of how the service
                    // capitalizes the field name.
                    if (a_fields[i].Name.ToLower().Contains("violation"))
                    //0877009 приводим к нижн. регистру. Причина - возможно значение может приходить в любом регистре
                    {
                        if (a_fields[i].Val.GetType() == typeof(string))
                        {
                            return a_fields[i].Val as string;
                        }
                        else if (a_fields[i].Val.GetType() == typeof(string[]))
                        {
                            StringBuilder sb = new StringBuilder();
                            string[] err = a_fields[i].Val as string[];
                            for (int ii = 0; ii < err.Length; ii++)
                            {
                                if(ii>0) sb.Append("\n");
                                sb.Append(err[ii]);
                            }
                            return sb.ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Uses the session's clients, which stay open afterward; a session is created if sessionId
        /// is unknown.
        /// </summary>
        public string SaveFile(Guid sessionId, string filePath, string newDocumentName, string taskCode)
        {
            AlbeVoConnectorSession session = GetSession(sessionId);
            return SaveFile(session.ServiceSecured, session.Service, filePath, newDocumentName, taskCode);
        }
        public string SaveFile(AlbeVoConnectorSession session, string filePath, string newDocumentName, string taskCode)
        {
            return SaveFile(session.ServiceSecured, session.Service, filePath, newDocumentName, taskCode);
        }
        /// <summary>
        /// Saves a new version of document or a document fast-view 
        /// </summary>
        /// <param name="filePath">Path to file to save</param>
        /// <param name="newDocumentName">Name of new document</param>
        /// <param name="taskCode">Code of task that will store a file</param>
        /// <returns>Code of task that was used to save file</returns>
        public string SaveFile(string filePath, string newDocumentName, string taskCode)
        {
            // Both clients are created for this upload and closed once SaveFile returns normally.
            AlbeVoSecureServiceClient serviceSecuredClient = CreateAlbeVoSecureServiceClient();
            AlbeVoService.AlbeVoServiceClient serviceClient = CreateAlbeVoServiceClient();
            string resultTaskCode = SaveFile(serviceSecuredClient, serviceClient, filePath, newDocumentName, taskCode);
            ServiceCall<AlbeVoService.AlbeVoService>.Close(serviceClient);
            ServiceCall<AlbeVoSecureService.AlbeVoSecureService>.Close(serviceSecuredClient);

            return resultTaskCode;
        }
        protected string SaveFile(AlbeVoSecureServiceClient serviceSecuredClient, AlbeVoService.AlbeVoServiceClient serviceClient, 
            string filePath, string newDocumentName, string taskCode)
        {
            // Returns the task code assigned by the service, or an empty string in three cases: an
            // argument is missing, the upload stays short of the file size, or the returned code
            // does not parse. A missing file, a malformed task code, a non-document topic or a
            // violation reported by the service throws instead.
            string newTaskCode = string.Empty;

            if (!string.IsNullOrEmpty(taskCode) && !string.IsNullOrEmpty(filePath) && serviceSecuredClient != null && serviceClient != null)
            {
                if (!File.Exists(filePath))
                {
                    throw new System.IO.FileNotFoundException(string.Format("File {0} doesn't exist", filePath), filePath);
                }

                #region Разбор кода задания на код топика и номер версии
                // The pattern is greedy and unanchored, so the topic code is everything before the
                // last '#' followed by digits or minus signs. "0001#3" gives topic "0001" and
                // version 3; "A#B#2" gives topic "A#B". A version that does not parse, such as
                // "--", or a negative one, such as "-1", becomes 0.
                Regex re = new Regex(@"(.+)\#([-\d]+)", RegexOptions.Compiled);
                Match match = re.Match(taskCode);

                string topicCode = string.Empty;
                int numVersion = 0;

                if (!match.Success)
                {
                    throw new ArgumentException(string.Format("Task code {0} has invalid format", taskCode));
                }

                if (match.Groups.Count > 2)
                {
                    topicCode = match.Groups[1].Value;
                    if (!int.TryParse(match.Groups[2].Value, out numVersion))
                    {
                        numVersion = 0;
                    }
                    else if (numVersion < 0)
                    {
                        numVersion = 0;
                    }
                }
                #endregion
                Field[][] responseData = null;
                #region Проверяем тип топика (должен быть документом)
                if (!string.IsNullOrEmpty(topicCode))
                {
                    // The topic type is checked only when the lookup returns data; a failed call
                    // leaves responseData null and the check is skipped. Both spellings of the
                    // name and type fields are requested, and GetFieldValue takes whichever one
                    // comes back as a TopicType.
                    Call(serviceSecuredClient, service => responseData = service.GetTopics(new[] { topicCode }, new[] { "topicname", "name", "topictype", "type" }, null));

                    if (responseData != null && responseData.Length > 0)
                    {
                        AlbeVoSecureService.TopicType topicType = AlbeVoConnector.GetFieldValue<AlbeVoSecureService.TopicType>(responseData[0], new[] { "topictype", "type" });

                        if (topicType != TopicType.Document)
                        {
                            throw new Exception(string.Format("{0} is not document type topic", topicCode));
                        }
                    }
                }

                #endregion
                #region Decide: is this file for document or fast-view
                //check document type 
                bool isFastView = false;
                string documentName = string.Empty;

                // An existing version (number above 0) is looked up to learn its document type and
                // current name. Version 0 skips the lookup, so isFastView stays false.
                if (numVersion > 0)
                {
                    Call(serviceSecuredClient, service => responseData = service.GetTasks(new[] { taskCode }, new[] { "documentType", "title", "attachedFiles" }));

                    if (responseData != null && responseData.Length > 0)
                    {
                        string errors = GetErrors(responseData[0]);
                        if (!string.IsNullOrEmpty(errors))
                        {
                            throw new Exception(errors);
                        }

                        //документ
                        byte docType = GetFieldValue<byte>(responseData[0], "documentType");
                        documentName = GetFieldValue<string>(responseData[0], "title");

                        // A clear lowest bit in documentType marks the target as a fast view: 2
                        // gives a fast view, 3 does not. A missing field reads as 0 and so also
                        // gives a fast view.
                        isFastView = (docType & 1) != 1;

                        AlbeVoSecureService.AttachmentFile[] attFiles = GetFieldValue<AlbeVoSecureService.AttachmentFile[]>(responseData[0], "attachedFiles");
                        if (attFiles != null && attFiles.Length > 0)
                        {
                            // When the task has an attached file, the first attachment's name
                            // replaces the title as the document name.
                            documentName = attFiles[0].FileName;
                        }
                    }
                }
                #endregion
                #region Decide: topic code for new document or new version
                string parentCode = string.Empty;
                // For a fast view the upload creates a new document: the original task code
                // becomes its parent, and the task code becomes topic + "#-1". Otherwise the
                // parent is topic + "#0" and the task code is kept.
                if (isFastView)
                {
                    parentCode = taskCode;
                    taskCode = topicCode + "#-1"; //если new document
                }
                else
                {
                    parentCode = topicCode + "#0";
                }
                #endregion
                #region Calculating values 

                FileInfo fileInfo = new FileInfo(filePath);
                long fileSize = fileInfo.Length;
                // For a new document (version 0) or a fast view, the name is newDocumentName, or
                // else the local file name. For an existing version it is newDocumentName, else
                // the name found above, else the local file name. Example: newDocumentName
                // "Report" with file "C:\in\r.docx" gives "Report", and ".docx" is added below.
                documentName = numVersion <= 0 || isFastView ? 
                    (string.IsNullOrEmpty(newDocumentName) ? fileInfo.Name : newDocumentName) : 
                    (string.IsNullOrEmpty(newDocumentName) ? 
                        (string.IsNullOrEmpty(documentName) ? fileInfo.Name : documentName) : newDocumentName);

                // A name with no extension takes the local file's extension.
                if (string.IsNullOrEmpty(Path.GetExtension(documentName)))
                {
                    documentName = Path.ChangeExtension(documentName, fileInfo.Extension);
                }
                #endregion
                #region Uploading data and saving task

                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The same reference ID goes with every progress query and upload pass of this
                    // call; the next SaveFile gets a new one.
                    string refID = Guid.NewGuid().ToString();

                    int numTries = 3;
                    bool bcontinue = false;

                    long numUploaded = 0, fullSize = fileSize, numUploadedAll = 0;
                    // Each pass asks the server how many bytes it already holds, seeks the local
                    // stream there, uploads the rest and adds what UploadFile reports. Example: a
                    // 10 MB file whose first pass stores 4 MB resumes from 4 MB and finishes at 10
                    // MB. A short pass uses up a try whether or not it made progress, so at most
                    // three passes run.
                    do
                    {
                        bcontinue = false;
                        Call(serviceSecuredClient, serviceClient, (service, token) =>
                                                {
                                                    if (numUploaded == 0 || numUploadedAll < fullSize)
                                                    {
                                                        numUploaded = service.GetUploadProgress(0, documentName, refID, taskCode, token);

                                                        stream.Seek(numUploaded, SeekOrigin.Begin);
                                                        // The running total restarts from the server's
                                                        // count, so bytes from an interrupted pass are not
                                                        // counted twice.
                                                        numUploadedAll = numUploaded;
                                                    }
                                                    numUploaded = service.UploadFile(0, documentName, refID, fileSize, taskCode, token, stream);
                                                    numUploadedAll += numUploaded;
                                                });

                        // The result of Call is not checked; a pass that fails leaves the counters
                        // as they were and is treated as short.
                        if (numUploaded == 0 || numUploadedAll < fullSize)
                        {
                            bcontinue = (numTries = numTries - 1) > 0;
                        }
                    }
                    while (bcontinue);
                    stream.Close();
                    List<Field> documentFields = new List<Field>();

                    // A short upload ends here without saving the task, and the method returns an
                    // empty string.
                    if (numUploadedAll == fullSize)
                    {
                        documentFields.Add(new Field { Name = "taskcode", Val = taskCode });
                        bool bWasSetTitle = false;

                        // The title is sent from newDocumentName when its base name differs,
                        // ignoring case, from the base name of documentName.
                        if (!string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(newDocumentName)) &&
                                          string.Compare(Path.GetFileNameWithoutExtension(documentName), Path.GetFileNameWithoutExtension(newDocumentName),
                                                         true) != 0)
                        {
                            documentFields.Add(new Field { Name = "title", Val = Path.GetFileNameWithoutExtension(newDocumentName) });
                            bWasSetTitle = true;
                        }
                        // A new document (task code ending "#-1") also gets a parent folder, a
                        // title taken from the document name without extension unless one was set
                        // above, and documentType 1.
                        if (taskCode.EndsWith("#-1"))
                        {
                            documentFields.Add(new Field { Name = "parentfolder", Val = parentCode });
                            if(!bWasSetTitle) //0900339
                                documentFields.Add(new Field { Name = "title", Val = Path.GetFileNameWithoutExtension(documentName) });
                            documentFields.Add(new Field { Name = "documentType", Val = (byte)1 });
                        }
                        
                        // The attachment name and DocumentStatus 2 are sent on every save, new
                        // document or new version.
                        documentFields.Add(new Field { Name = "AddedAttachedFiles", Val = documentName });
                        documentFields.Add(new Field { Name = "DocumentStatus", Val = (byte)2 });

                        // One task is saved per call. The reply is checked for violations, which
                        // throw, and then the new task code is read from it.
                        Call(serviceSecuredClient, serviceForDelegate =>
                                                {
                                                    responseData =
                                                        serviceForDelegate.SaveTasks(new Field[][] { documentFields.ToArray() }, //здесь одно задание для сохранения
                                                                                     string.Empty,
                                                                                     string.Empty,
                                                                                     true);
                                                });

                        if (responseData != null && responseData.Length > 0)
                        {
                            string errors = GetErrors(responseData[0]);
                            if (!string.IsNullOrEmpty(errors))
                            {
                                throw new Exception(errors);
                            }

                            taskCode = AlbeVoConnector.GetFieldValue<string>(responseData[0], "taskCode");
                            // The code is kept only if AlbeVoID.Parse accepts it; Parse also
                            // overwrites topicCode and numVersion, which are not read after this
                            // point.
                            if (Utils.AlbeVoID.Parse(taskCode, out topicCode, out numVersion))
                            {
                                newTaskCode = taskCode;
                            }
                        }
                    }
                }
                #endregion
            }
            return newTaskCode;
        }

        public string GetFile(Guid sessionId, string a_pathToSave, string documentTaskCode, int nVersion, bool isFastView)
        {
            AlbeVoConnectorSession session = GetSession(sessionId);
            return GetFile(session.ServiceSecured, session.Service, a_pathToSave, documentTaskCode, nVersion, isFastView);
        }
        public string GetFile(AlbeVoConnectorSession session, string a_pathToSave, string documentTaskCode, int nVersion, bool isFastView)
        {
            return GetFile(session.ServiceSecured, session.Service, a_pathToSave, documentTaskCode, nVersion, isFastView);
        }
        /// <summary>
        /// Downloads a document from AlbeVo.
        /// </summary>
        /// <param name="a_pathToSave">
        /// Valid path to directory where the necessary documents should be stored.
        /// </param>
        /// <param name="documentTaskCode">
        /// The AlbeVo code of document version (for ex., 0001#0).
        /// </param>
        /// <param name="nVersion">
        /// The number of document version to download. If -1 then the latest version will be downloaded.
        /// </param>
        /// <param name="isFastView">
        /// If 1 then fast-view of the document will be downloaded.
        /// </param>
        /// <returns>
        /// The full path to downloaded document. 
        /// </returns>
        public string GetFile(string a_pathToSave, string documentTaskCode, int nVersion, bool isFastView)
        {
            AlbeVoSecureServiceClient serviceSecuredClient = CreateAlbeVoSecureServiceClient();
            AlbeVoService.AlbeVoServiceClient serviceClient = CreateAlbeVoServiceClient();

            string resultFilePath = GetFile(serviceSecuredClient, serviceClient, a_pathToSave, documentTaskCode, nVersion, isFastView);

            ServiceCall<AlbeVoService.AlbeVoService>.Close(serviceClient);
            ServiceCall<AlbeVoSecureService.AlbeVoSecureService>.Close(serviceSecuredClient);

            return resultFilePath;
        }
        public string GetFile(AlbeVoSecureServiceClient serviceSecuredClient, AlbeVoService.AlbeVoServiceClient serviceClient,
                                                                    string a_pathToSave, string documentTaskCode, int nVersion, bool isFastView)
        {
            // Returns the full path of the downloaded or already present file. It returns an empty
            // string when there is no attachment for the requested version or the file is zero
            // bytes long. It throws for a missing target folder, attachments with no non-negative
            // version, an unknown fast-view name or an incomplete download.
            string resultFilePath = string.Empty;
            FileInfo fInfo = null;
            string fileName = string.Empty;

            // A directory is taken as "directory/", so the document keeps its own name in it.
            if (Directory.Exists(a_pathToSave))
                a_pathToSave = a_pathToSave.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // With the trailing separator added above, a directory gives folderName equal to
            // itself and an empty file name, while a file path gives its folder and its name.
            // Example: existing "C:\docs" becomes "C:\docs\", giving folder "C:\docs" and name "".
            // A new path "C:\docs\a.pdf" gives folder "C:\docs" and name "a.pdf".
            string folderName = Path.GetDirectoryName(a_pathToSave);
            string fName = Path.GetFileName(folderName);

            // An existing file becomes the candidate to overwrite, and fileName stays empty. A
            // path to a file that does not exist yet needs an existing folder, and its name
            // becomes the name to save under.
            if (File.Exists(a_pathToSave))
            {
                fInfo = new FileInfo(a_pathToSave);
            }
            else
            {
                if (!Directory.Exists(folderName))
                {
                    throw new Exception(string.Format("Directory {0} doesn't exist", folderName));
                }
                else
                {
                    fileName = Path.GetFileName(a_pathToSave);
                }
            }

            {
                //get source document/fast-view attachments
                Field[][] responseData = null;
                // Fast views and documents are listed under different attachment fields; the
                // chosen field name is also used to read the reply.
                string requestedAttachments = isFastView ? "AttachedFastViewFiles" : "AttachedFiles";

                // A failed call leaves responseData null; nothing is then chosen or downloaded,
                // and the method returns an empty string.
                Call(serviceSecuredClient,
                        service => { responseData = service.GetTasks(new[]{documentTaskCode}, new string[]{requestedAttachments}); });

                AlbeVoSecureService.AttachmentFile requestedAttachment = null;
                if (responseData != null && responseData.Length > 0)
                {
                    AlbeVoSecureService.AttachmentFile[] attachedDocuments = 
                        AlbeVoConnector.GetFieldValue<AlbeVoSecureService.AttachmentFile[]>(responseData[0], requestedAttachments);

                    Dictionary<int, List<AlbeVoSecureService.AttachmentFile>> verAttachments = 
                        new Dictionary<int, List<AlbeVoSecureService.AttachmentFile>>();
                    int latestVersion = -1;
                    List<AlbeVoSecureService.AttachmentFile> tmpv = null;
                    if (attachedDocuments != null && attachedDocuments.Length > 0)
                    {
                        // Attachments are grouped by version number while the highest version is
                        // tracked: versions 1, 2, 2 give two groups and a latest version of 2.
                        foreach(AlbeVoSecureService.AttachmentFile f in attachedDocuments)
                        {
                            tmpv = null;
                            if (latestVersion < f.Version)
                            {
                                latestVersion = f.Version;
                            }
                            if (!verAttachments.TryGetValue(f.Version, out tmpv))
                            {
                                tmpv = new List<AlbeVoSecureService.AttachmentFile>();
                                verAttachments[f.Version] = tmpv;
                            }
                            tmpv.Add(f);
                        }
                        // A negative nVersion asks for the latest version found.
                        if (nVersion < 0)
                        {
                            nVersion = latestVersion;
                        }
                        if (latestVersion < 0)
                        {
                            throw new Exception(string.Format("DocumentTask {0} ({1} ver.)  has no any {2} to download.", documentTaskCode, nVersion < 0 ? "latest" : nVersion.ToString(), isFastView ? "fast-views" : "documents"));
                        }
                        // If the requested version has no attachments, nothing is chosen and the
                        // method returns an empty string.
                        if (verAttachments.TryGetValue(nVersion, out tmpv) && tmpv != null && tmpv.Count > 0)
                        {
                            // For a fast view with a target file name, that name (ignoring case)
                            // picks the attachment; otherwise the first attachment of the version
                            // is taken.
                            if (isFastView && !string.IsNullOrEmpty(fileName))
                            {
                                requestedAttachment = tmpv.Find(attachmentFileInfo => string.Compare(attachmentFileInfo.FileName.ToLower(), fileName.ToLower()) == 0);
                                if (requestedAttachment == null)
                                {
                                    throw new Exception(string.Format("DocumentTask {0} has no fast-view file {1}", documentTaskCode, fileName));
                                }
                            }
                            if (requestedAttachment == null)
                                requestedAttachment = tmpv[0];
                        }
                    }
                }

                // Skips the download when a file of exactly the attachment's size is already at
                // the target: either the given existing file, or, for a directory, the
                // attachment's own name inside it. Size is the only thing compared.
                if (requestedAttachment != null)
                {
                    string existedFile = string.Empty;
                    if (fInfo == null)
                    {
                        FileInfo fInfo1 = new FileInfo(a_pathToSave);
                        if((fInfo1.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            existedFile = Path.Combine(a_pathToSave, requestedAttachment.FileName);
                        }
                        else
                        {
                            existedFile = a_pathToSave;
                        }

                        if (File.Exists(existedFile))
                            fInfo = new FileInfo(existedFile);
                    }
                    if (fInfo != null && requestedAttachment.Size == fInfo.Length)
                    {
                        resultFilePath = fInfo.FullName;
                    }
                }//endif (requestedAttachment != null)

                if (string.IsNullOrEmpty(resultFilePath) && requestedAttachment != null)
                {
                    // The download goes to a temporary file first and is copied to the target only
                    // once it is complete, so an interrupted transfer leaves the target untouched.
                    long bytesRead = 0, fileSize = 0;
                    string filePath = Path.GetTempFileName();

                    using (FileStream fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                    {
                        System.IO.Stream dataStream = null;
                        int numTries = _numDownloadTries;
                        bool bcycle = false;
                        long offset = 0;
                        int nFlush = 0;

                        // The plain client's operation timeout is set to five minutes before the
                        // passes start.
                        if (serviceClient.InnerChannel != null)
                            serviceClient.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(5);
                        do
                        {
                            // Each pass asks for data starting at the bytes already written, so an
                            // interrupted pass resumes instead of starting over. DownloadFile
                            // returns the full file size, which decides when the loop is done.
                            offset = bytesRead;

                            nFlush = 0;

                            Call(serviceSecuredClient, serviceClient, (service, token) =>
                                                    {
                                                        fileSize = service.DownloadFile(isFastView, requestedAttachment.FileName, offset,
                                                                                            documentTaskCode, token, nVersion,
                                                                                            out dataStream);
                                                    });
                            // If the call fails, dataStream stays null and the pass writes
                            // nothing.
                            if (dataStream != null)
                            {
                                int bufferSize = MAX_BUFFER_SIZE;
                                var buffer = new byte[bufferSize];
                                int bytesReadCurrent = 0;

                                // The stream is copied in chunks of up to MAX_BUFFER_SIZE bytes
                                // until Read returns 0; nFlush counts the bytes this pass wrote.
                                while ((bytesReadCurrent = dataStream.Read(buffer, 0, bufferSize)) > 0 && bufferSize > 0)
                                {
                                    fileStream.Write(buffer, 0, bytesReadCurrent);
                                    bytesRead += bytesReadCurrent;

                                    nFlush += bytesReadCurrent;
                                    bufferSize -= bytesReadCurrent;
                                    if (dataStream.CanRead && bufferSize <= 0)
                                        bufferSize = MAX_BUFFER_SIZE;
                                }
                                // Closed, and not read again if the next pass gets no stream.
                                dataStream.Close();
                                dataStream = null;
                            }//endif (dataStream != null)
                            bcycle = false;
                            // A short result repeats the pass. A pass that wrote bytes repeats
                            // without using a try, while a pass that wrote nothing uses one of
                            // _numDownloadTries, so three empty passes in all end the loop.
                            // Example: for a 10 MB file, pass one gets 6 MB and pass two resumes
                            // at 6 MB and gets the rest.
                            if (bytesRead < fileSize)
                            {
//пробуем еще раз
                                if (nFlush > 0)
                                {
                                    bcycle = true;
                                }
                                else
                                {
                                    if ((numTries = numTries - 1) > 0)
                                    {
                                        bcycle = true;
                                    }
                                }
                            }//endif (bytesRead < fileSize)
                        } while (bcycle);
                        fileStream.Close();
                    }//endusing (FileStream fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write))

                    // The download counts as complete only when the bytes read equal the size
                    // reported by the last DownloadFile. A zero-byte result or a mismatch deletes
                    // the temporary file and throws FileDownloadException.
                    if (bytesRead == fileSize)
                    {
                        if(bytesRead > 0)
                        {
                            bool breadOnly = false;
                            // A read-only target is made writable for the copy and marked
                            // read-only again afterward.
                            if (fInfo != null && (fInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                fInfo.Attributes &= ~FileAttributes.ReadOnly;
                                breadOnly = true;
                            }

                            // With no file name, the target is the existing file or the
                            // attachment's name in the folder; with one, it is the caller's name
                            // in the folder.
                            if (string.IsNullOrEmpty(fileName))
                            {
                                // A file that is there already is replaced where it is.
                                resultFilePath = fInfo != null ? fInfo.FullName : Path.Combine(folderName, requestedAttachment.FileName);
                            }
                            else
                            {
                                resultFilePath = Path.Combine(folderName, fileName);
                            }
                            // Overwriting is allowed; the temporary file is removed once the copy
                            // is done.
                            File.Copy(filePath, resultFilePath, true);
                            File.Delete(filePath);
                            if (breadOnly)
                            {
                                File.SetAttributes(resultFilePath, File.GetAttributes(resultFilePath) | FileAttributes.ReadOnly);
                            }
                        }
                        else if(File.Exists(filePath))
                        {
                            File.Delete(filePath);
                            resultFilePath = string.Empty;
                            throw new FileDownloadException(documentTaskCode, nVersion);
                        }
                    }
                    else if(File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        resultFilePath = string.Empty;
                        throw new FileDownloadException(documentTaskCode, nVersion);
                    }
                }//endif (string.IsNullOrEmpty(resultFilePath) && requestedAttachment != null)
            }

            // A zero-length result is reported as an empty path, including an existing file
            // accepted above because its size matched a zero-size attachment.
            if (!string.IsNullOrEmpty(resultFilePath))
            {
                fInfo = new FileInfo(resultFilePath);
                if (fInfo.Length == 0)
                {
                    resultFilePath = string.Empty;
                }
            }

            return resultFilePath;
        }//endprocedure GetFile
    #endregion
    }//endclass AlbeVoConnector
}//endnamespace
