// Stand-in for the Membase/Enyim memcached client, which no registry serves: a small client of
// the memcached text protocol. The server is "host:port" in the appSettings key "MembaseServer".
using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Enyim.Caching.Memcached
{
    public enum StoreMode
    {
        Add = 1,
        Replace,
        Set
    }
}

namespace Membase
{
    using Enyim.Caching.Memcached;

    /// <summary>
    /// Each call opens a new TCP connection to the single server named in MembaseServer and closes
    /// it afterwards, and all calls on one client wait on a single lock. The Enyim client instead
    /// keeps pooled sockets to the servers listed in its configuration section.
    /// </summary>
    public class MembaseClient
    {
        private const int StringFlag = 1;
        private const int ObjectFlag = 2;
        private readonly object sync = new object();

        public bool TryGet(string key, out object value)
        {
            value = null;
            lock (sync)
            {
                using (var connection = Open())
                {
                    connection.WriteLine("get " + key);
                    string header = connection.ReadLine();
                    if (!header.StartsWith("VALUE "))
                    {
                        return false;
                    }
                    string[] parts = header.Split(' ');
                    int flags = int.Parse(parts[2]);
                    byte[] data = connection.ReadBytes(int.Parse(parts[3]));
                    connection.ReadLine();
                    connection.ReadLine();
                    value = flags == StringFlag ? Encoding.UTF8.GetString(data) : new BinaryFormatter().Deserialize(new MemoryStream(data));
                    return true;
                }
            }
        }

        public bool Store(StoreMode mode, string key, object value, DateTime expiresAt)
        {
            int flags = value is string ? StringFlag : ObjectFlag;
            byte[] data;
            if (value is string text)
            {
                data = Encoding.UTF8.GetBytes(text);
            }
            else
            {
                var memory = new MemoryStream();
                new BinaryFormatter().Serialize(memory, value);
                data = memory.ToArray();
            }
            lock (sync)
            {
                using (var connection = Open())
                {
                    connection.WriteLine(string.Format("{0} {1} {2} {3} {4}", mode.ToString().ToLowerInvariant(), key, flags, ExpirationTime(expiresAt), data.Length));
                    connection.Write(data);
                    connection.WriteLine("");
                    return connection.ReadLine() == "STORED";
                }
            }
        }

        public bool Remove(string key)
        {
            lock (sync)
            {
                using (var connection = Open())
                {
                    connection.WriteLine("delete " + key);
                    return connection.ReadLine() == "DELETED";
                }
            }
        }

        /// <summary>
        /// Memcached takes up to 30 days as seconds from now, and a later time as a Unix time.
        /// </summary>
        private static long ExpirationTime(DateTime expiresAt)
        {
            DateTime utc = expiresAt.Kind == DateTimeKind.Local ? expiresAt.ToUniversalTime() : expiresAt;
            double seconds = (utc - DateTime.UtcNow).TotalSeconds;
            if (seconds > 30 * 24 * 3600)
            {
                return (long)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
            }
            return Math.Max(1, (long)Math.Ceiling(seconds));
        }

        private static Connection Open()
        {
            string[] server = ConfigurationManager.AppSettings["MembaseServer"].Split(':');
            return new Connection(new TcpClient(server[0], int.Parse(server[1])));
        }

        private sealed class Connection : IDisposable
        {
            private readonly TcpClient client;
            private readonly NetworkStream stream;

            public Connection(TcpClient client)
            {
                this.client = client;
                stream = client.GetStream();
            }

            public void WriteLine(string line)
            {
                Write(Encoding.UTF8.GetBytes(line + "\r\n"));
            }

            public void Write(byte[] data)
            {
                stream.Write(data, 0, data.Length);
            }

            public string ReadLine()
            {
                var line = new MemoryStream();
                int b;
                while ((b = stream.ReadByte()) >= 0 && b != '\n')
                {
                    if (b != '\r')
                    {
                        line.WriteByte((byte)b);
                    }
                }
                return Encoding.UTF8.GetString(line.ToArray());
            }

            public byte[] ReadBytes(int count)
            {
                byte[] data = new byte[count];
                int offset = 0;
                while (offset < count)
                {
                    int read = stream.Read(data, offset, count - offset);
                    if (read <= 0)
                    {
                        throw new IOException("The memcached server closed the connection.");
                    }
                    offset += read;
                }
                return data;
            }

            public void Dispose()
            {
                stream.Dispose();
                client.Close();
            }
        }
    }
}
