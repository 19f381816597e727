// An example host program of Step.TellaNia: sets up the gateway over SSH, then reaches the cloud.
// Arguments: [HOST [LOGIN [PASSWORD]]] of the gateway, the stand-in's of stubs/gateway by default.
using MConnectSDK;
using Step.Model.DTOModels;
using Step.TellaNia;
using Step.TellaNia.Exceptions;
using System.Net;

// Each positional argument replaces its default only when it is given, so with two arguments the
// login comes from the command line and the password stays at its default.
string host = args.Length > 0 ? args[0] : "127.0.0.1";
string login = args.Length > 1 ? args[1] : "gateway";
string password = args.Length > 2 ? args[2] : "gateway";

// One controller serves every gateway call below, and all of them share the single catch, so a
// failing read also skips the write and the connection test that follow it.
GatewayController gateway = new GatewayController(host, login, password);
try
{
    Console.WriteLine("Network configuration:" + Environment.NewLine + gateway.ReadGatewayNetworkConfiguration());
    Console.WriteLine("Proxy configuration:" + Environment.NewLine + gateway.ReadGatewayProxyConfiguration());

    gateway.WriteGatewayNetworkConfiguration(new GatewayNetworkConfigurationBuilder()
        .IpAddress(IPAddress.Parse("10.20.30.40"))
        .NetMaskAddress(IPAddress.Parse("255.255.255.0"))
        .DefaultGatewayAddress(IPAddress.Parse("10.20.30.1"))
        .GenerateConfiguration());
    Console.WriteLine("Static network configuration written, read back:" + Environment.NewLine + gateway.ReadGatewayNetworkConfiguration());

    Console.WriteLine("Connection test: " + gateway.TestGatewayConnection(5));
}
catch (GatewayException e)
{
    Console.WriteLine("GatewayException: " + e.Message);
}

// The cloud part runs whether or not the gateway part failed, because the catch only prints the
// message and does not return.
MConnectSDKWrapper connect = new MConnectSDKWrapper();
Console.WriteLine("InitSDK: " + await connect.InitSDK());

// A failed sign-in gives null, which is why the import is done only when a user came back.
UserData user = await connect.TryUserLogin("operator", "operator");
Console.WriteLine("TryUserLogin: " + (user != null ? user.Username : "null"));
if (user != null)
    Console.WriteLine("ImportConnectUsers: " + await connect.ImportConnectUsers(new List<UserData> { user }));

// SendMessage is not awaited, so its result is printed directly; the empty model is sent as it
// stands.
Console.WriteLine("SendMessage: " + connect.SendMessage(new DTOMessageModel()));
