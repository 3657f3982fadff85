/*
 * Runs a caller's delegate against a WCF service proxy and handles the outcome. Call reports
 * success, a need to authenticate, or failure without letting any exception escape. Use creates a
 * channel from a factory shared per T, runs the delegate, then closes the channel or aborts it.
 * Close shuts down a ClientBase proxy, aborting it when it has faulted.
 */
using System;
using System.ServiceModel;

namespace PSConnector.Utils
{
    public static class ServiceCall<T> where T : class
    {
        /// <summary>
        /// 返回调用服务后的状态
        /// </summary>
        /// <param name="proxy">服务代理</param>
        /// <param name="codeBlock">要调用服务的委托</param>
        /// <returns>调用服务后的状态</returns>
        public static CallResult Call(T proxy, UseServiceDelegate<T> codeBlock)
        {
            // Any exception not matched below leaves the result as Failed, and no exception
            // escapes this method.
            CallResult result = CallResult.Failed;

            try
            {
                codeBlock(proxy);
                result = CallResult.Ok;
            }
            catch (System.IdentityModel.Tokens.SecurityTokenValidationException)
            {
                result = CallResult.NeedAuthenticate;
            }
            catch (Exception ex)
            {
                // An exception whose message contains "security", in any letter case, is also
                // treated as needing authentication.
                if (ex.Message.ToLower().IndexOf("security") > -1)
                {
                    result = CallResult.NeedAuthenticate;
                }
            }

            return result;
        }

        /// <summary>
        /// 调用ServiceContract信道形成的服务
        /// </summary>
        /// <param name="codeBlock">要调用服务的委托</param>
        /// <returns>调用成功返回true, 否则返回false</returns>
        public static bool Use(UseServiceDelegate<T> codeBlock)
        {
            // Each call gets its own channel, but every channel comes from the single factory
            // created on the first call.
            var proxy = (IClientChannel)(_channelFactory ?? (_channelFactory = new ChannelFactory<T>(""))).CreateChannel();
            bool success = false;

            try
            {
                codeBlock((T)proxy);
                proxy.Close();
                success = true;
            }
            finally
            {
                // Abort runs when the delegate or Close threw, or when the channel has faulted;
                // any exception then continues to the caller after this block.
                if (proxy.State == CommunicationState.Faulted || success == false)
                {
                    proxy.Abort();
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// 关闭代理
        /// </summary>
        /// <param name="proxy">要关闭的代理</param>
        public static void Close(ClientBase<T> proxy)
        {
            if (proxy != null)
            {
                try
                {
                    // Calling Close on a faulted channel throws, so a faulted proxy is aborted
                    // instead; errors from either path are swallowed.
                    if (proxy.State != CommunicationState.Faulted)
                    {
                        proxy.Close();
                    }
                    else
                    {
                        proxy.Abort();
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// One factory per T, made by the first Use call and shared by the later ones.
        /// </summary>
        public static ChannelFactory<T> _channelFactory;
    }
}
