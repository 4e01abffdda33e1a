using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using System.Linq;

/// <summary>
/// Runs after a failed upload to locate where connectivity breaks. Each step stops at the first
/// failure.
/// </summary>
public static class FtpDiagnostics
{
    /// <summary>
    /// Returns 0 on success, or the number of the step that failed: 1 gateway, 2 internet, 3 DNS, 4
    /// server ping, 5 port 21, 6 login.
    /// </summary>
    public static int RunDiagnostics(string ftpAddress, string username, string password)
    {
        string resolvedIpAddress = null;

        // Step 1: Ping Default Gateway (LAN Test)
        {
            Logger.LogFile($"Testing default gateway ping...");

            // Can return "Unknown", which is then passed to PingHost as a host name.
            string defaultGatewayIp = GetDefaultGateway();

            Logger.LogFile($"Testing default gateway ping... (IP: {defaultGatewayIp})");

            // A null reply covers both a timeout and an exception inside PingHost.
            string defaultGatewayReply = PingHost(defaultGatewayIp);
            if (defaultGatewayReply == null)
            {
                Logger.LogFile($"##### Error: Cannot reach the default gateway ({defaultGatewayIp}). Check LAN connectivity.", "error");
                return 1;
            }

            Logger.LogFile($"Default gateway is reachable. (Reply from: {defaultGatewayReply})");
        }

        // Step 2: Ping Google.com (WAN Connectivity Test)
        {
            Logger.LogFile($"Testing internet connectivity by pinging google.com...");

            // A failure here means no reply from google.com within 3 seconds, and the run returns
            // 2 before the FTP server is tried.
            string googleReply = PingHost("google.com");
            if (googleReply == null)
            {
                Logger.LogFile($"##### Error: Cannot reach google.com. Check WAN connectivity.", "error");
                return 2;
            }

            Logger.LogFile($"Internet connectivity is working. (Reply from: {googleReply})");
        }

        // Step 3: Resolve DNS (or use the IP address directly)
        {
            Logger.LogFile($"Testing DNS resolution...");

            // Drop the "ftp://" prefix that the uploader and login test accept
            string host = ftpAddress.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ? ftpAddress.Substring("ftp://".Length) : ftpAddress;

            // The host must be bare after the prefix. A path or port in the server value is passed
            // whole to IP parsing and DNS.
            if (IsIpAddress(host))
            {
                resolvedIpAddress = host; // Use the IP address directly
            }
            else
            {
                // If it's not an IP, attempt DNS resolution
                if (!TryResolveDns(host, out resolvedIpAddress))
                {
                    Logger.LogFile($"##### Error: DNS resolution failed. Ensure the FTP address is valid.", "error");
                    return 3;
                }
            }

            // We now have the resolved IP address
            Logger.LogFile($"Resolved FTP address: {resolvedIpAddress}");
        }

        // Step 4: Ping the FTP server (destination server test) using the resolved IP
        {
            Logger.LogFile($"Testing server ping... (IP: {resolvedIpAddress})");

            // Pings the first resolved address only, not every address DNS returned.
            string serverReply = PingHost(resolvedIpAddress);
            if (serverReply == null)
            {
                Logger.LogFile($"##### Error: Server ({resolvedIpAddress}) is unreachable (Ping failed).", "error");
                return 4;
            }

            Logger.LogFile($"Server is reachable. (Reply from: {serverReply})");
        }

        // Step 5: Test FTP port (default port 21) using the resolved IP
        {
            Logger.LogFile($"Testing if FTP port 21 is open...");

            // Always port 21, even if the server value names another port.
            if (!IsPortOpen(resolvedIpAddress, 21))
            {
                Logger.LogFile($"##### Error: FTP port 21 is closed.", "error");
                return 5;
            }

            Logger.LogFile($"FTP port 21 is open.");
        }

        // Step 6: Try logging into the FTP server (using provided username/password)
        {
            Logger.LogFile($"Testing FTP login...");

            // Uses the original address, not the resolved IP, so the FTP URI keeps the host name.
            int ftpLoginResult = TestFtpLogin(ftpAddress, username, password);
            if (ftpLoginResult != 0)
            {
                Logger.LogFile($"##### Error: FTP login failed. Check credentials.", "error");
                return 6;
            }

            Logger.LogFile($"All diagnostic tests passed successfully.");
        }

        return 0; // All diagnostics passed successfully
    }


    // Get the default gateway (LAN) address using NetworkInterface
    private static string GetDefaultGateway()
    {
        try
        {
            // Use LINQ to find the default gateway IP address
            var defaultGateway = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().GatewayAddresses)
                .Select(g => g.Address.ToString())
                .FirstOrDefault();  // Get the first available gateway

            // Takes the first gateway of any interface that is up, whichever interface that is.
            return defaultGateway ?? "Unknown";
        }
        catch (Exception ex)
        {
            Logger.LogFile($"##### Error: Failed to get default gateway: {ex.Message}", "error");
            return "Unknown";
        }
    }



    // Ping remote host
    private static string PingHost(string host)
    {
        try
        {
            using (var ping = new Ping())
            {
                // 3000 ms timeout. Returns the replying address, or null for any non-success
                // status or exception.
                var reply = ping.Send(host, 3000); // 3 second timeout
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    return reply.Address.ToString(); // Return the IP address from the reply
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogFile($"##### Error: Ping to {host} failed: {ex.Message}", "error");
        }
        return null;
    }


    // Check if the address is an IP address
    private static bool IsIpAddress(string address)
    {
        // Accepts both IPv4 and IPv6 text.
        return IPAddress.TryParse(address, out _);
    }

    // Try to resolve DNS
    private static bool TryResolveDns(string ftpAddress, out string ipAddress)
    {
        ipAddress = null;
        try
        {
            var hostEntry = Dns.GetHostEntry(ftpAddress);
            // The first address is taken in whatever order DNS returned them. An empty list counts
            // as failure.
            ipAddress = hostEntry.AddressList.FirstOrDefault()?.ToString();
            return !string.IsNullOrEmpty(ipAddress);
        }
        catch (Exception ex)
        {
            Logger.LogFile($"##### Error: DNS resolution failed: {ex.Message}", "error");
            return false;
        }
    }

    // Check if the FTP port (21 by default) is open
    private static bool IsPortOpen(string ipAddress, int port)
    {
        try
        {
            using (var client = new TcpClient())
            {
                // The connect is bounded to 3 seconds by waiting on the async handle.
                var result = client.BeginConnect(ipAddress, port, null, null);
                var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3));
                if (success)
                {
                    client.EndConnect(result);
                    return true;
                }
                // On timeout, EndConnect is skipped and the pending connect is dropped when the
                // client is disposed.
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogFile($"##### Error: Port test failed: {ex.Message}", "error");
            return false;
        }
    }

    // Test FTP login
    private static int TestFtpLogin(string ftpAddress, string username, string password)
    {
        try
        {
            // Ensure the FTP address starts with "ftp://"
            if (!ftpAddress.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpAddress = "ftp://" + ftpAddress; // Add the "ftp://" prefix if missing
            }

            // Listing the root is the login probe. A successful listing means the credentials were
            // accepted.
            var request = (FtpWebRequest)WebRequest.Create(ftpAddress); // Will now have "ftp://"
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(username, password);
            request.UseBinary = true;
            request.UsePassive = true;

            using (var response = (FtpWebResponse)request.GetResponse())
            {
                Logger.LogFile($"FTP login succeeded. Response: {response.StatusDescription}", "success");

                return 0; // Success
            }
        }
        catch (WebException ex)
        {
            // Check if the exception response is an FTP response and log specific error
            if (ex.Response is FtpWebResponse ftpResponse)
            {
                // Only 530 (NotLoggedIn) gets a specific message. Other FTP errors return 6 with
                // just the caller's generic log.
                if (ftpResponse.StatusCode == FtpStatusCode.NotLoggedIn)
                {
                    Logger.LogFile($"##### Error: FTP login failed. Either the username or password is incorrect.", "error");
                }
            }
            // Always returns 6 on failure, matching the step number returned by RunDiagnostics.
            return 6; // Failure
        }
        catch (Exception ex)
        {
            Logger.LogFile($"##### Error: Unexpected error during FTP login test: {ex.Message}", "error");
            return 6; // Failure
        }
    }
}
