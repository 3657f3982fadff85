using System;
using System.ServiceModel;
using PSConnector.AlbeVoSecureService;
using PSConnector.Utils;
using PSConnector.AlbeVoService;

namespace PSConnector.AlbeVo
{
	/// <summary>
	/// Represents a session for a AlbeVo connection
	/// </summary>
	public class AlbeVoConnectorSession
	{

		#region Variables

		protected AlbeVoConnector _connector;
		protected AlbeVoServiceClient _service;
        protected AlbeVoSecureServiceClient _serviceSecured;

		protected Guid _id = Guid.Empty;

		protected String _token = String.Empty;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the session using the specified connector
		/// </summary>
		/// <param name="connector">The connector to be used in the session</param>
		public AlbeVoConnectorSession(AlbeVoConnector connector)
		{			
			_connector = connector;
			_id = Guid.NewGuid();
		}

		#endregion

		#region Properties

		public Guid ID { get { return _id; } }

		public AlbeVoServiceClient Service
		{
			get
			{
				// The client is created lazily on first access. If there is no connector, this
				// returns null.
				if (_service == null && _connector != null)
				{
					_service = _connector.CreateAlbeVoServiceClient();
				}

				return _service;
			}
		}

		public AlbeVoSecureServiceClient ServiceSecured
		{
			get
			{
				if (_serviceSecured == null && _connector != null)
				{
					_serviceSecured = _connector.CreateAlbeVoSecureServiceClient();
				}

				return _serviceSecured;
			}

		}

		public String Token { get { return _token; } }

		#endregion

		#region Methods

		/// <summary>
		/// Authenticates this session instance and stores the obtained token
		/// for subsequent calls in this session.
		/// </summary>
		/// <returns>True if no token was obtained</returns>
		public Boolean Authenticate()
		{
			if (_connector != null)
			{
				_token = _connector.Authenticate(ServiceSecured);
			}

			// Returns true when no token was obtained, so true means authentication failed. A
			// session with no connector also returns true, because the token stays empty.
			return String.IsNullOrEmpty(_token);
		}

		#endregion

		public void Close()
		{
			if (_serviceSecured != null)
			{
				// The secure client is closed and released first, so the next ServiceSecured
				// access creates a new client from the connector.
				ServiceCall<PSConnector.AlbeVoSecureService.AlbeVoSecureService>.Close(_serviceSecured);
				_serviceSecured = null;
			}

			if (_service != null)
			{
				ServiceCall<PSConnector.AlbeVoService.AlbeVoService>.Close(_service);
				_service = null;
			}
            // The token is cleared, so Authenticate must be called again before the session is
            // reused.
            _token = string.Empty;
		}
	}
}
