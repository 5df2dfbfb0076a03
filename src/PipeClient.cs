/*
 * Writes one UTF-8 string to a named pipe on this machine. It waits up to timeout milliseconds to
 * connect and throws TimeoutException if none comes.
 */
using System.IO.Pipes;
using System.Text;

namespace LantaVan
{
    class PipeClient
    {
        public static void Send(string pipe, string data, int timeout)
        {
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipe, PipeDirection.Out))
            {
                client.Connect(timeout);

                byte[] bytes = Encoding.UTF8.GetBytes(data);
                client.Write(bytes, 0, bytes.Length);
                client.Flush();
            }
        }
    }
}
