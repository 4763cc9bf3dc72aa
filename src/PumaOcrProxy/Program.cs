/*
 * Hosts PumaService on a named-pipe endpoint and a TCP endpoint on the loopback address, both
 * named after the single command-line argument. Once the host is open, it signals a waiting
 * process through a named semaphore, then blocks on a named mutex before closing the host.
 * Exceptions go to the event log and the exit code stays 0; only a wrong argument count returns
 * -1.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using FenmeBex.Activities.Shared;

namespace PumaOcrProxy
{
    class Program
    {
        private static string SourceName = "FenmeBex Workflow Extensions Proxy";

        private static string serviceName;

        static int Main(string[] args)
        {
            try
            {
                // Without exactly one argument there is no endpoint address or name for the
                // synchronization objects, so the process exits before it creates a host.
                if (args.Length != 1)
                    return -1;

                serviceName = args[0];

                using (ServiceHost srv = new ServiceHost(typeof(PumaService),
                    new Uri(@"net.pipe://127.0.0.1/FenmeBex"),
                    new Uri(@"net.tcp://127.0.0.1/FenmeBex")))
                {
                    srv.Authorization.ImpersonateCallerForAllOperations = false;
                    srv.AddServiceEndpoint(typeof(IOcrPuma), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                    {
                        MaxReceivedMessageSize = OcrPumaConstans.MaxFileSize,
                        TransferMode = TransferMode.Streamed,
                        SendTimeout = OcrPumaConstans.SendTimeout,
                        ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
                        {
                            MaxStringContentLength = OcrPumaConstans.MaxStringLength
                        }
                    }, serviceName);
                    srv.AddServiceEndpoint(typeof(IOcrPuma), new NetTcpBinding(SecurityMode.None)
                    {
                        HostNameComparisonMode = HostNameComparisonMode.Exact,
                        MaxReceivedMessageSize = OcrPumaConstans.MaxFileSize,
                        TransferMode = TransferMode.Streamed,
                        SendTimeout = OcrPumaConstans.SendTimeout,
                        ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
                        {
                            MaxStringContentLength = OcrPumaConstans.MaxStringLength
                        }
                    }, serviceName);
                    srv.OpenTimeout = new TimeSpan(0, 1, 0);
                    srv.Open();
                    if (srv.State != CommunicationState.Opened)
                        throw new Exception("Not opened");
                    // Release tells the other process that both endpoints are listening. The
                    // "Global\" prefix puts the name in the machine-wide namespace. If the
                    // semaphore does not exist, OpenExisting throws and the host is disposed
                    // without any signal.
                    var semaphore = System.Threading.Semaphore.OpenExisting("Global\\se" + serviceName);
                    semaphore.Release();
                    semaphore.Close();
                    var mutex = System.Threading.Mutex.OpenExisting("Global\\mu" + serviceName);
                    // WaitOne returns when the mutex is acquired or after one hour. Its result is
                    // ignored, so in both cases the host is then closed.
                    mutex.WaitOne(new TimeSpan(1, 0, 0));
                    mutex.Close();
                    srv.Close();
                }
            }
            catch (Exception e)
            {
                WriteException(e);
            }

            return 0;
        }

        public static void WriteException(Exception e)
        {
            EventLog.WriteEntry(SourceName, e.GetType().FullName + ", " + e.Message);
        }
    }
}
