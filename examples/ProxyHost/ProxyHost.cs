// Plays the workflow host that starts PumaOcrProxy and calls its service. On Windows the host starts
// PumaOcrProxy.exe as a process of its own; under Mono named semaphores and mutexes reach only within one
// process, so this runs the proxy's unchanged Main in an AppDomain of its own, on a thread of this process.
// Mono's WCF client cannot send a second streamed request over one net.tcp channel, and its named-pipe
// listener needs a moment between connections: each call gets a channel of its own after a short pause.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using FenmeBex.Activities.Shared;

namespace ProxyHost
{
    public class ProxyHost : IDisposable
    {
        private readonly string name = "ProxyHost" + Guid.NewGuid().ToString("N");
        private readonly Semaphore semaphore;
        private readonly Mutex mutex;
        private readonly Thread thread;
        private readonly Binding binding;
        private readonly string address;

        public ProxyHost(string scheme)
        {
            semaphore = new Semaphore(0, 1, "Global\\se" + name);
            mutex = new Mutex(true, "Global\\mu" + name);
            thread = new Thread(() => ExitCode = RunProxy(name));
            thread.IsBackground = true;
            thread.Start();
            if (!semaphore.WaitOne(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("The proxy did not signal that its service is open.");
            var quotas = new XmlDictionaryReaderQuotas() { MaxStringContentLength = OcrPumaConstans.MaxStringLength };
            binding = scheme == "net.tcp"
                ? (Binding)new NetTcpBinding(SecurityMode.None)
                {
                    MaxReceivedMessageSize = OcrPumaConstans.MaxFileSize,
                    TransferMode = TransferMode.Streamed,
                    SendTimeout = OcrPumaConstans.SendTimeout,
                    ReaderQuotas = quotas
                }
                : new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    MaxReceivedMessageSize = OcrPumaConstans.MaxFileSize,
                    TransferMode = TransferMode.Streamed,
                    SendTimeout = OcrPumaConstans.SendTimeout,
                    ReaderQuotas = quotas
                };
            address = scheme + "://127.0.0.1/FenmeBex/" + name;
        }

        public int ExitCode { get; private set; }

        public static int RunProxy(params string[] args)
        {
            string proxy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PumaOcrProxy.exe");
            return AppDomain.CreateDomain("PumaOcrProxy").ExecuteAssembly(proxy, args);
        }

        public void Call(Action<IOcrPuma> call)
        {
            Call<object>(p =>
            {
                call(p);
                return null;
            });
        }

        public T Call<T>(Func<IOcrPuma, T> call)
        {
            Thread.Sleep(200);
            var factory = new ChannelFactory<IOcrPuma>(binding, address);
            try
            {
                return call(factory.CreateChannel());
            }
            finally
            {
                factory.Abort();
            }
        }

        public void Dispose()
        {
            mutex.ReleaseMutex();
            thread.Join();
            mutex.Close();
            semaphore.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("ProxyHost.exe <net.pipe|net.tcp> <language> <documentType> <image>...");
                return 1;
            }
            var host = new ProxyHost(args[0]);
            using (host)
            {
                host.Call(p => p.SetRecognize(int.Parse(args[1]), int.Parse(args[2]), false, false, false));
                foreach (string image in args.Skip(3))
                {
                    string text;
                    using (Stream stream = File.OpenRead(image))
                        text = host.Call(p => p.Recognize(stream));
                    Console.WriteLine(text ?? "Not recognized: " + host.Call(p => p.GetExceptionMessage()));
                }
            }
            Console.WriteLine("PumaOcrProxy returned " + host.ExitCode);
            return 0;
        }
    }
}
