/*
 * Checks the network and proxy builders without any gateway. Each case builds fresh builders, so
 * the only shared state is three read-only addresses. The tests pin down three things: which
 * missing, zero or blank inputs make GenerateConfiguration or a setter throw, which exception type
 * each case raises, and which fields come out null once DHCP or no proxy is chosen.
 */
using System;
using System.Net;
using Xunit;

namespace Step.TellaNia.Tests
{
    public class ConfigurationBuilderTests
    {
        private static readonly IPAddress Address = IPAddress.Parse("10.0.0.5");
        private static readonly IPAddress Netmask = IPAddress.Parse("255.255.255.0");
        private static readonly IPAddress Gateway = IPAddress.Parse("10.0.0.1");

        [Fact]
        public void NetworkBuilderRefusesMissingZeroAndBlankValues()
        {
            // A setup that lacks only the default gateway must raise FormatException, while the
            // zero or malformed values below raise ArgumentException. The exception type therefore
            // tells a missing value apart from a bad one.
            Assert.Throws<FormatException>(() => new GatewayNetworkConfigurationBuilder()
                .IpAddress(Address).NetMaskAddress(Netmask).GenerateConfiguration());
            Assert.Throws<ArgumentException>(() => new GatewayNetworkConfigurationBuilder()
                .IpAddress(IPAddress.Any).NetMaskAddress(Netmask).DefaultGatewayAddress(Gateway).GenerateConfiguration());
            Assert.Throws<ArgumentException>(() => new GatewayNetworkConfigurationBuilder()
                .IpAddress(Address).NetMaskAddress(IPAddress.Parse("0.255.255.0")).DefaultGatewayAddress(Gateway).GenerateConfiguration());
            Assert.Throws<ArgumentException>(() => new GatewayNetworkConfigurationBuilder()
                .HasDhcp(true).DnsAddresses(new[] { IPAddress.Any }).GenerateConfiguration());
            // A DNS prefix that contains a space is treated as badly formed rather than invalid.
            Assert.Throws<FormatException>(() => new GatewayNetworkConfigurationBuilder()
                .HasDhcp(true).DnsPrefixes(new[] { "plant local" }).GenerateConfiguration());
        }

        [Fact]
        public void DhcpClearsTheStaticFields()
        {
            // The static fields are set first and HasDhcp(true) comes last, and the result is
            // expected to carry none of them.
            GatewayNetworkConfiguration configuration = new GatewayNetworkConfigurationBuilder()
                .IpAddress(Address).NetMaskAddress(Netmask).DefaultGatewayAddress(Gateway).HasDhcp(true).GenerateConfiguration();

            Assert.Null(configuration.ipAddress);
            Assert.Null(configuration.netMaskAddress);
            Assert.Null(configuration.defaultGatewayAddress);
        }

        [Fact]
        public void ProxyBuilderRefusesMissingZeroAndBlankValuesAndClearsWithoutProxy()
        {
            // Turning the proxy on with a port but no address fails when the configuration is
            // generated.
            Assert.Throws<FormatException>(() => new GatewayProxyConfigurationBuilder().HasProxy(true).Port(3128).GenerateConfiguration());
            // Unlike the cases around it, a zero proxy address is refused by the setter itself,
            // before GenerateConfiguration is reached.
            Assert.Throws<ArgumentException>(() => new GatewayProxyConfigurationBuilder().Address(IPAddress.Any));
            // A password that contains a space is accepted by the setter but rejected when the
            // configuration is generated.
            Assert.Throws<FormatException>(() => new GatewayProxyConfigurationBuilder()
                .HasProxy(true).Address("proxy.local").Username("operator").Password("with space").GenerateConfiguration());

            // With HasProxy(false), every value set before it is dropped: the address, user,
            // password and exclusions are null and the port is 0.
            GatewayProxyConfiguration none = new GatewayProxyConfigurationBuilder()
                .Address("proxy.local").Port(3128).Username("operator").Password("s3cret").NoproxyAddresses(new[] { "localhost" })
                .HasProxy(false).GenerateConfiguration();
            Assert.Null(none.address);
            Assert.Equal(0u, none.port);
            Assert.Null(none.username);
            Assert.Null(none.password);
            Assert.Null(none.noproxyAddresses);
        }
    }
}
