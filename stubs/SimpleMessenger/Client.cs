// Stand-in for the third-party SimpleMessenger TCP library, which no registry serves: a TCP
// client with the members the controller calls to hand a transaction to a physical lane.
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SimpleMessenger
{
    public class Client
    {
        private TcpClient tcpClient;

        public void Connect(string ip, string port)
        {
            tcpClient = new TcpClient();
            tcpClient.Connect(ip, int.Parse(port));
        }

        public void Send(byte[] data)
        {
            tcpClient.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// The lane's reply decoded as Constant.SimplifiedChineseCode, or null while none has
        /// come; the caller polls, so it waits briefly before it says none.
        /// </summary>
        public string getResponseFromLane()
        {
            if (tcpClient.Available == 0)
            {
                Thread.Sleep(50);
                if (tcpClient.Available == 0)
                {
                    return null;
                }
            }
            byte[] buffer = new byte[tcpClient.Available];
            int read = tcpClient.GetStream().Read(buffer, 0, buffer.Length);
            return Encoding.GetEncoding(Constant.SimplifiedChineseCode).GetString(buffer, 0, read);
        }

        public void Disconnect()
        {
            tcpClient.Close();
        }
    }
}
