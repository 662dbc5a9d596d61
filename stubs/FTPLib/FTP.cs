// Stand-in for the FTP library MiniPK was built against, not that library: the members btnUpload_Click calls,
// doing real FTP through FluentFTP. PassiveMode = false is active mode (PORT).
using System.Collections.Generic;
using System.IO;
using FluentFTP;

namespace FTPLib
{
    public class FTP
    {
        private FtpClient client;
        private Stream local;
        private Stream remote;
        private readonly byte[] buffer = new byte[4096];

        public bool PassiveMode { get; set; }
        public string ResponseString { get; private set; }
        public long BytesTotal { get; private set; }
        public long FileSize { get; private set; }

        public void Connect(string server, string user, string password)
        {
            client = new FtpClient(server, user, password);
            client.Config.DataConnectionType = PassiveMode ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.PORT;
            client.Connect();
            Reply();
        }

        public void ChangeDir(string path)
        {
            client.SetWorkingDirectory(path);
            Reply();
        }

        public List<string> List()
        {
            List<string> names = new List<string>(client.GetNameListing());
            Reply();
            return names;
        }

        public void OpenUpload(string localFile, string remoteFile)
        {
            local = File.OpenRead(localFile);
            FileSize = local.Length;
            BytesTotal = 0;
            remote = client.OpenWrite(remoteFile);
            Reply();
        }

        // Sends the next part of the file: the bytes sent by this call, 0 when it is all sent.
        public int DoUpload()
        {
            int read = local.Read(buffer, 0, buffer.Length);
            if (read > 0)
            {
                remote.Write(buffer, 0, read);
                BytesTotal += read;
                return read;
            }
            local.Dispose();
            remote.Dispose();
            client.GetReply();
            Reply();
            return 0;
        }

        public void Disconnect()
        {
            client.Disconnect();
        }

        private void Reply()
        {
            ResponseString = client.LastReply.Code + " " + client.LastReply.Message;
        }
    }
}
