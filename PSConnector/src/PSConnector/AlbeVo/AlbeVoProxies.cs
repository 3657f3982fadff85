/*
 * Declares callbacks that receive a service client and token, or the secure service client alone.
 */
using PSConnector.AlbeVoSecureService;

namespace PSConnector.AlbeVo
{
    public delegate void UseServiceDelegate(AlbeVoService.AlbeVoServiceClient client, string token);
    public delegate void UseServiceSecuredDelegate(AlbeVoSecureService.AlbeVoSecureServiceClient clientSecured);
}
