/*
 * Accepts TCP connections on a local port and turns each text line a client sends into an
 * m_StreamsReadLine event. The constructor starts the listener and queues DoClientAccepting on the
 * thread pool. That loop blocks in AcceptTcpClient and queues one ProcessClient work item per
 * connection. Handlers are therefore called on thread-pool threads, possibly from several clients
 * at once, and must marshal any UI work themselves.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StartupShell
{
    internal class AllStreamsTcpListener
    {
        /// <summary>
        /// Receives one line of text, without its line terminator, as returned by
        /// StreamReader.ReadLine.
        /// </summary>
        public delegate void AllStreamsInDelegate(string response);

        public event AllStreamsInDelegate m_StreamsReadLine;

        private TcpListener m_TcpServer;

        public AllStreamsTcpListener(int port)
        {
            // Resolve the local host address and listen on its first entry
            string host_name = "localhost";
            // Only the first address that DNS returns for the local host name is used, so the
            // address the listener binds to depends on the resolver's order.
            IPHostEntry hent = Dns.GetHostEntry(host_name);
            IPAddress[] list = hent.AddressList;
            IPAddress IPAddressHost = list[0];

            try
            {
                m_TcpServer = new TcpListener(IPAddressHost, port);
                m_TcpServer.Start();
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoClientAccepting), m_TcpServer);
            }
            catch
            {
                // A failure while creating or starting the listener is swallowed here: the field
                // is left null and no accept loop is queued.
                m_TcpServer = null;
            }
        }

        private void DoClientAccepting(object server)
        {
            TcpListener s = (TcpListener)server;

            /* Accept and queue client connection requests */
            while (true)
            {
                // Blocks until a client connects; the loop has no exit condition, so this work
                // item occupies one pool thread for the life of the process.
                TcpClient client = s.AcceptTcpClient();

                /* Asynchronously handle input and output with client  */
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessClient), client);
            }
        }

        private void ProcessClient(Object client)
        {

            TcpClient p = (TcpClient)client;
            try
            {
                using (NetworkStream ns = p.GetStream())
                {

                    StreamReader sr = new StreamReader(ns);

                    bool flag = true;
                    do
                    {
                        try
                        {
                            string line;
                            // ReadLine returns null when the client closes its side, which ends
                            // the loop; a read exception also ends it, and the client is then
                            // closed in the finally block.
                            if ((line = sr.ReadLine()) != null)
                            {
                                if (m_StreamsReadLine != null)
                                {
                                    m_StreamsReadLine(line);
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        catch
                        {
                            flag = false;
                        }
                    } while (flag);
                }
            }
            finally
            {
                if (p != null)
                {
                    p.Close();
                }
            }
        }
    }
}
