using Step.TellaNia.Events;
using Step.TellaNia.Exceptions;
using System;
using System.Net;
using System.Threading;
using Xunit;

// The gateway tests share one stand-in gateway, which a reboot takes down: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Step.TellaNia.Tests
{
    /// <summary>
    /// Runs GatewayController against the stand-in gateway that stubs/start.sh starts on this
    /// machine; GATEWAY_HOST points it elsewhere on this machine.
    /// </summary>
    public class GatewayControllerTests
    {
        /// <summary>
        /// The host is read once per process, because the field is static.
        /// </summary>
        private static readonly string Host = Environment.GetEnvironmentVariable("GATEWAY_HOST") ?? "127.0.0.1";
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own controller
        /// and none of its state carries over between tests.
        /// </summary>
        private readonly GatewayController gateway = new GatewayController(Host, "gateway", "gateway");

        [Fact]
        public void NetworkConfigurationIsWrittenAndReadBack()
        {
            GatewayNetworkConfiguration written = new GatewayNetworkConfigurationBuilder()
                .IpAddress(IPAddress.Parse("10.20.30.40"))
                .NetMaskAddress(IPAddress.Parse("255.255.255.0"))
                .DefaultGatewayAddress(IPAddress.Parse("10.20.30.1"))
                .DnsAddresses(new[] { IPAddress.Parse("10.20.30.2"), IPAddress.Parse("10.20.30.3") })
                .DnsPrefixes(new[] { "plant.local", "step.lan" })
                .GenerateConfiguration();
            gateway.WriteGatewayNetworkConfiguration(written);
            // The comparison uses ToString, so the round trip only has to keep what ToString
            // shows.
            Assert.Equal(written.ToString(), gateway.ReadGatewayNetworkConfiguration().ToString());

            // The gateway is left on DHCP, which is the state later tests and runs find it in.
            GatewayNetworkConfiguration dhcp = new GatewayNetworkConfigurationBuilder().HasDhcp(true).GenerateConfiguration();
            gateway.WriteGatewayNetworkConfiguration(dhcp);
            Assert.Equal(dhcp.ToString(), gateway.ReadGatewayNetworkConfiguration().ToString());
        }

        [Fact]
        public void ProxyConfigurationIsWrittenAndReadBack()
        {
            GatewayProxyConfiguration written = new GatewayProxyConfigurationBuilder()
                .HasProxy(true)
                .Address("proxy.plant.local")
                .Port(3128)
                .Username("operator")
                .Password("s3cret")
                .NoproxyAddresses(new[] { "localhost", "plant.local" })
                .GenerateConfiguration();
            gateway.WriteGatewayProxyConfiguration(written);
            Assert.Equal(written.ToString(), gateway.ReadGatewayProxyConfiguration().ToString());

            // The gateway is left with no proxy configured.
            GatewayProxyConfiguration none = new GatewayProxyConfigurationBuilder().HasProxy(false).GenerateConfiguration();
            gateway.WriteGatewayProxyConfiguration(none);
            Assert.Equal(none.ToString(), gateway.ReadGatewayProxyConfiguration().ToString());
        }

        [Fact]
        public void ConnectionTestIsOkOnlyWhileTheWebAddressAnswers()
        {
            // The address that stubs/gateway/testConnection.conf names.
            using (HttpListener web = new HttpListener())
            {
                web.Prefixes.Add("http://127.0.0.1:18080/");
                web.Start();
                // Only the first incoming request is answered; the continuation closes its
                // response with the default status.
                web.GetContextAsync().ContinueWith(request => request.Result.Response.Close());
                Assert.Equal(GatewayConnectionStatus.OK, gateway.TestGatewayConnection(5));
            }
            // Once the using block has disposed the listener, nothing answers at that address, and
            // the same call is expected to report WEB_ERROR.
            Assert.Equal(GatewayConnectionStatus.WEB_ERROR, gateway.TestGatewayConnection(5));
        }

        [Fact]
        public void RebootGatewayReturnsOnceTheGatewayAnswersAgain()
        {
            // The call is expected to block until the gateway is back, and the read that follows
            // proves it answers again.
            gateway.RebootGateway(0);
            Assert.NotNull(gateway.ReadGatewayProxyConfiguration());
        }

        [Fact]
        public void RebootGatewayAsyncTellsItsHandlerNoError()
        {
            GatewayRebootEventHandlerArgs result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The handler stores its arguments before calling Set, so once Wait returns true
                // the value of result can be seen on this thread.
                gateway.RebootGatewayAsync(0, (sender, args) => { result = args; done.Set(); });
                // The three-minute limit keeps the test from hanging if the handler never runs; on
                // a timeout this assertion fails before result, still null, is used.
                Assert.True(done.Wait(TimeSpan.FromMinutes(3)));
            }
            // ErrorMessage is passed as the failure text, so a failed assertion shows the
            // gateway's own error.
            Assert.False(result.ErrorStatus, result.ErrorMessage);
        }

        [Fact]
        public void SshFailuresReachTheCallerAsGatewayException()
        {
            // A wrong password must come back as GatewayException, not as an exception from the
            // SSH library.
            GatewayController wrongPassword = new GatewayController(Host, "gateway", "wrong");
            Assert.Throws<GatewayException>(() => wrongPassword.ReadGatewayNetworkConfiguration());

            // The builder must accept "proxy:bad", since this call sits outside Assert.Throws;
            // only the gateway side refuses it, when it is written.
            GatewayProxyConfiguration refused = new GatewayProxyConfigurationBuilder()
                .HasProxy(true).Address("proxy:bad").Port(8080).GenerateConfiguration();
            Assert.Throws<GatewayException>(() => gateway.WriteGatewayProxyConfiguration(refused));
        }
    }
}
