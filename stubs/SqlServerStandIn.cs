// Stand-in for SQL Server, for tests: speaks SqlClient's TDS on loopback, runs SQL on in-memory SQLite.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Stubs;

public class SqlServerStandIn
{
    private TcpListener _listener = new(IPAddress.Loopback, 0);
    private SqliteConnection _db = new("Data Source=:memory:");

    /* Serve each client on its own task, on a free port. */
    public SqlServerStandIn()
    {
        _db.Open();
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                // A batch that SQLite refuses ends the connection.
                _ = Serve(client).ContinueWith(task => client.Dispose());
            }
        });
    }

    /* Connection string for this server. */
    public string ConnectionString
    {
        get { return "Server=127.0.0.1," + ((IPEndPoint)_listener.LocalEndpoint).Port + ";User Id=sa;Password=sa"; }
    }

    /* Answer each message until the client leaves or a batch fails. */
    private async Task Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var header = new byte[8];
        while (true)
        {
            await stream.ReadExactlyAsync(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            await stream.ReadExactlyAsync(body);
            var writer = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            writer.Write(Convert.FromHexString("0401000000000100"));
            if (header[0] == 1)
            {
                Run(writer, Encoding.Unicode.GetString(body[BitConverter.ToInt32(body)..]));
            }
            else
            {
                // Pre-login: version 15.0, no encryption; login: LOGINACK for TDS 7.4, then DONE
                writer.Write(Convert.FromHexString(header[0] == 0x12 ? "00000B00060100110001FF0F000000000002"
                    : "AD0A0001740000040000000000FD" + new string('0', 24)));
            }
            var packet = ((MemoryStream)writer.BaseStream).ToArray();
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            await stream.WriteAsync(packet);
        }
    }

    /* Run a batch; write its rows as nvarchar, then DONE. */
    private void Run(BinaryWriter writer, string sql)
    {
        lock (_db)
        {
            var reader = new SqliteCommand(sql, _db).ExecuteReader();
            var columns = reader.FieldCount;
            var rows = 0L;
            if (columns > 0)
            {
                writer.Write(new byte[] { 0x81, (byte)columns, 0 });
            }
            for (var i = 0; i < columns; i++)
            {
                writer.Write(Convert.FromHexString("000000000100E7401F0904D00034"));
                writer.Write((byte)reader.GetName(i).Length);
                writer.Write(reader.GetName(i).ToCharArray());
            }
            while (reader.Read())
            {
                rows++;
                writer.Write((byte)0xD1);
                for (var i = 0; i < columns; i++)
                {
                    var text = reader.GetValue(i).ToString();
                    writer.Write((short)(reader.IsDBNull(i) ? -1 : text.Length * 2));
                    writer.Write(text.ToCharArray());
                }
            }
            reader.Close();
            writer.Write(Convert.FromHexString("FD10000000"));
            writer.Write(Math.Max(rows, reader.RecordsAffected));
        }
    }
}
