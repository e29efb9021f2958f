using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Whether the device is online: Reachable asks the system for a connected network, PingTest goes
/// further and pings the network's gateway.
/// </summary>
public static class DraranorConnectivity
{
    const int PING_TIMEOUT_MS = 2000;

    public static bool Reachable()
    {
        try
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The ping runs on a worker thread; the callback runs on the main thread with true when a
    /// gateway answered.
    /// </summary>
    public static void PingTest(Action<bool> callback)
    {
        if (Global.instance == null)
        {
            callback(PingGateways());
            return;
        }
        bool answered = false;
        Semaphore done = Global.CreateWaiter(() => callback(answered));
        Task.Run(() =>
        {
            answered = PingGateways();
            Global.ReleaseWaiter(done);
        });
    }

    static bool PingGateways()
    {
        try
        {
            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.OperationalStatus != OperationalStatus.Up || network.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (GatewayIPAddressInformation gateway in network.GetIPProperties().GatewayAddresses)
                {
                    if (gateway.Address.Equals(IPAddress.Any) || gateway.Address.Equals(IPAddress.IPv6Any))
                    {
                        continue;
                    }
                    using (Ping ping = new Ping())
                    {
                        if (ping.Send(gateway.Address, PING_TIMEOUT_MS).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        return false;
    }
}
