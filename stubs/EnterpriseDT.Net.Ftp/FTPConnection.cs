// Stand-in for edtFTPnet's EnterpriseDT.Net.Ftp, which no package registry serves. It holds only
// what Executor_FTP uses of FTPConnection and hands the work on to FluentFTP.
using System;
using FluentFTP;

namespace EnterpriseDT.Net.Ftp
{
    public enum FTPConnectMode
    {
        ACTIVE,
        PASV
    }

    public enum FTPTransferType
    {
        ASCII,
        BINARY
    }

    /// <summary>
    /// The server refused the login; the message carries the server's reply code, e.g. "code=530".
    /// </summary>
    public class FTPAuthenticationException : Exception
    {
        public FTPAuthenticationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class BytesTransferredEventArgs : EventArgs
    {
        public BytesTransferredEventArgs(long byteCount)
        {
            ByteCount = byteCount;
        }

        /// <summary>
        /// Bytes of the current file transferred so far.
        /// </summary>
        public long ByteCount { get; private set; }
    }

    public delegate void BytesTransferredHandler(object sender, BytesTransferredEventArgs e);

    public class FTPFile
    {
        public FTPFile(long size)
        {
            Size = size;
        }

        public long Size { get; private set; }
    }

    public class FTPConnection : IDisposable
    {
        private FtpClient client;

        public event BytesTransferredHandler BytesTransferred;

        public bool AutoLogin { get; set; }
        public string ServerAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int ServerPort { get; set; }
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        private FTPConnectMode connectMode = FTPConnectMode.PASV;
        public FTPConnectMode ConnectMode
        {
            get { return connectMode; }
            set
            {
                connectMode = value;
                if (client != null)
                    client.Config.DataConnectionType = value == FTPConnectMode.PASV ? FtpDataConnectionType.PASV : FtpDataConnectionType.PORT;
            }
        }

        private FTPTransferType transferType = FTPTransferType.BINARY;
        public FTPTransferType TransferType
        {
            get { return transferType; }
            set
            {
                transferType = value;
                if (client != null)
                    client.Config.UploadDataType = client.Config.DownloadDataType =
                        value == FTPTransferType.BINARY ? FtpDataType.Binary : FtpDataType.ASCII;
            }
        }

        public FTPConnection()
        {
            ServerPort = 21;
            Timeout = 30000;
            AutoLogin = true;
        }

        /// <summary>
        /// Connects and, with AutoLogin, logs in; a refused login throws FTPAuthenticationException.
        /// </summary>
        public void Connect()
        {
            client = new FtpClient(ServerAddress, ServerPort);
            if (AutoLogin)
                client.Credentials = new System.Net.NetworkCredential(UserName, Password);
            if (Timeout > 0)
            {
                client.Config.ConnectTimeout = Timeout;
                client.Config.ReadTimeout = Timeout;
                client.Config.DataConnectionConnectTimeout = Timeout;
                client.Config.DataConnectionReadTimeout = Timeout;
            }
            ConnectMode = connectMode;
            TransferType = transferType;
            try
            {
                client.Connect();
            }
            catch (FluentFTP.Exceptions.FtpAuthenticationException ex)
            {
                throw new FTPAuthenticationException(ex.Message + " (code=" + ex.CompletionCode + ")", ex);
            }
        }

        public bool DirectoryExists(string directory)
        {
            return client.DirectoryExists(directory);
        }

        public void CreateDirectory(string directory)
        {
            client.CreateDirectory(directory);
        }

        public void ChangeWorkingDirectory(string directory)
        {
            client.SetWorkingDirectory(directory);
        }

        public bool Exists(string remoteFile)
        {
            return client.FileExists(remoteFile);
        }

        /// <summary>
        /// Unlike edtFTPnet, whose GetFileInfos lists the files of the directory it is given, this
        /// stub treats the argument as one file and returns a single entry holding only the size
        /// that FluentFTP reports for it, which is -1 when FluentFTP cannot get a size.
        /// </summary>
        public FTPFile[] GetFileInfos(string remoteFile)
        {
            return new FTPFile[] { new FTPFile(client.GetFileSize(remoteFile)) };
        }

        public void UploadFile(string localPath, string remoteFile)
        {
            client.UploadFile(localPath, remoteFile, FtpRemoteExists.Overwrite, false, FtpVerify.None, Progress());
        }

        public void DownloadFile(string localPath, string remoteFile)
        {
            client.DownloadFile(localPath, remoteFile, FtpLocalExists.Overwrite, FtpVerify.None, Progress());
        }

        private Action<FtpProgress> Progress()
        {
            return p =>
            {
                BytesTransferredHandler handler = BytesTransferred;
                if (handler != null)
                    handler(this, new BytesTransferredEventArgs(p.TransferredBytes));
            };
        }

        /// <summary>
        /// Ends a transfer by dropping the connection.
        /// </summary>
        public void CancelTransfer()
        {
            // Unlike edtFTPnet, where CancelTransfer stops only the current transfer and leaves
            // the connection usable, this stub disconnects, so a later call needs Connect again.
            Close();
        }

        public void Close()
        {
            if (client != null && client.IsConnected)
                client.Disconnect();
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }
    }
}
