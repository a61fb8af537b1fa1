// Stand-in for the application server behind IKNmRpvedWCF, which can't be had here. It hosts the
// bridge's own contract over net.tcp, checks logins against the pairs given at start and keeps
// each provider's rows and last params in memory, so that the bridge has something to talk to.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KactusDiscovery;
using KNmRpvedBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var users = new Dictionary<string, string>();
            for (int i = 2; i < args.Length; i++)
            {
                var pair = args[i].Split(new[] { '=' }, 2);
                users[pair[0]] = pair[1];
            }
            var host = Open(int.Parse(args[0]), TimeSpan.FromSeconds(int.Parse(args[1])), users);
            Console.WriteLine("Escuchando en " + host.BaseAddresses[0] + "; Enter para terminar");
            // With no console to read (started with < /dev/null), it runs until it is ended.
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:port/KNmRpvedWCF; a session idle for longer
        /// than idle is ended.
        /// </summary>
        public static ServiceHost Open(int port, TimeSpan idle, IDictionary<string, string> users)
        {
            AppServerService.Users = users;
            var host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + port));
            var binding = new NetTcpBinding(SecurityMode.None) { ReceiveTimeout = idle };
            var endpoint = host.AddServiceEndpoint(typeof(IKNmRpvedWCF), binding, "KNmRpvedWCF");
            KnownTypesBehavior.Apply(endpoint.Contract);
            host.Open();
            // Mono's listener drops the binding's timeouts, so its dispatcher would wait ten
            // minutes for a session's next message; handing it the binding ends an idle session.
            var timeouts = typeof(ChannelDispatcher).GetField("timeouts", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var dispatcher in host.ChannelDispatchers)
                timeouts?.SetValue(dispatcher, binding);
            return host;
        }
    }
}
