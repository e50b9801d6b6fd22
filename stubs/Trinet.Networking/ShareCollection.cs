// Stand-in for Trinet.Networking, a Windows library that lists a server's shares: only what
// ModelCheckUtility calls. GetShares lists the host's disk shares for real over SMB2 with SMBLibrary,
// logged in anonymously, as a guest would browse them.
using System.Collections.Generic;
using System.IO;
using SMBLibrary;
using SMBLibrary.Client;

namespace Trinet.Networking
{
    public enum ShareType
    {
        Disk = 0,
    }

    public class Share
    {
        public Share(string netName, ShareType shareType)
        {
            NetName = netName;
            ShareType = shareType;
        }

        public string NetName { get; private set; }

        public ShareType ShareType { get; private set; }
    }

    public class ShareCollection : List<Share>
    {
        // server: "\\host\" (or "\\host")
        public static ShareCollection GetShares(string server)
        {
            string host = server.Trim('\\');
            SMB2Client client = new SMB2Client();
            if (!client.Connect(host, SMBTransportType.DirectTCPTransport))
            {
                throw new IOException("No SMB server answers at " + host);
            }
            try
            {
                NTStatus status = client.Login(string.Empty, string.Empty, string.Empty);
                if (status != NTStatus.STATUS_SUCCESS)
                {
                    throw new IOException("Anonymous login to " + host + " failed: " + status);
                }
                // SMBLibrary's ListShares enumerates the disk shares only
                List<string> names = client.ListShares(out status);
                client.Logoff();
                if (status != NTStatus.STATUS_SUCCESS)
                {
                    throw new IOException("Listing the shares of " + host + " failed: " + status);
                }
                ShareCollection shares = new ShareCollection();
                foreach (string name in names)
                {
                    // This stub tags every share as Disk; the real Trinet collection also lists
                    // printer, IPC and special shares, each with its own type.
                    shares.Add(new Share(name, ShareType.Disk));
                }
                return shares;
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
