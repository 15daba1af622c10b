using System;
using System.Net.Sockets;

namespace Armour
{
    /// <summary>
    /// A container for socket helper methods.
    /// </summary>
    public static class SocketHelper
    {
        #region Public methods

        /// <summary>
        /// Tests in the background whether a TCP connection to a server can be opened.
        /// </summary>
        /// <param name="host">The server's host name or address.</param>
        /// <param name="port">The TCP port.</param>
        /// <param name="callback">Receives true when the connection opened, false otherwise; it runs on the calling thread's context, e.g. the UI thread.</param>
        public static async void TestAsync(string host, int port, Action<bool> callback)
        {
            bool result;
            try
            {
                using (var client = new TcpClient())
                {
                    await client.ConnectAsync(host, port);
                    result = client.Connected;
                }
            }
            catch (Exception)
            {
                // Any failure (unknown host, refused, unreachable) means the server cannot be reached.
                result = false;
            }

            callback?.Invoke(result);
        }

        #endregion
    }
}
