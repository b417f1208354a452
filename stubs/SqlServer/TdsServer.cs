// Stand-in for SQL Server, serving this library's own calls: not part of the library.
// It speaks as much TDS 7.4 as System.Data.SqlClient needs without encryption (PRELOGIN, LOGIN7,
// SQL batches, RPC sp_executesql, attention) and hands each statement to SqlEngine.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// A TDS listener on 127.0.0.1 over one in-memory catalog.
/// </summary>
public sealed class TdsServer : IDisposable
{
    /// <summary>
    /// Any LOGIN7 is accepted here. Only the requested packet size and the database name are read,
    /// and the user name and password are never checked, whereas SQL Server authenticates the login
    /// and refuses a bad one. The only login failure the stub reports is error 4060, for a database
    /// its engine does not have.
    /// </summary>
    private const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
    private const ushort DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

    private readonly TcpListener _listener;
    private readonly SqlEngine _engine = new SqlEngine();

    /// <summary>
    /// Gets the port listened on (a free one when 0 was given)
    /// </summary>
    public int Port { get; }

    public TdsServer(int port = 14330)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        Task.Run(AcceptAsync);
    }

    public void Dispose()
    {
        _listener.Stop();
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var packetSize = 4096;
            string loginDatabase = null, database = null;
            try
            {
                while (ReadMessage(stream, out var type, out var status, out var payload))
                {
                    var reply = new TokenWriter();
                    switch (type)
                    {
                        case PreLogin:
                            Send(stream, PreLoginReply(), packetSize);
                            continue;
                        case Login7:
                            var requested = BitConverter.ToInt32(payload, 8);
                            var name = LoginString(payload, 68);
                            loginDatabase = database = name.Length == 0 ? "master" : name;
                            if (!_engine.HasDatabase(database))
                            {
                                reply.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
                                reply.Done(DoneError, 0, 0);
                                Send(stream, reply.ToArray(), packetSize);
                                return;
                            }
                            reply.EnvChange(1, database, "master");
                            reply.CollationChange();
                            reply.LoginAck();
                            reply.EnvChange(4, requested.ToString(), packetSize.ToString());
                            reply.Done(0, 0, 0);
                            Send(stream, reply.ToArray(), packetSize);
                            packetSize = requested;
                            continue;
                        case Attention:
                            reply.Done(DoneAttention, 0, 0);
                            break;
                        case Batch:
                        case Rpc:
                            // A reset-connection request only puts the session back on its login
                            // database here. SQL Server also resets the rest of the session state.
                            if ((status & 0x08) != 0) database = loginDatabase;
                            database = Run(type == Rpc, payload, database, reply);
                            break;
                        default:
                            return;
                    }
                    Send(stream, reply.ToArray(), packetSize);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Runs a batch or an sp_executesql call and writes its results; returns the session's database
    /// </summary>
    private string Run(bool isRpc, byte[] payload, string database, TokenWriter reply)
    {
        var position = (int)BitConverter.ToUInt32(payload, 0); // ALL_HEADERS
        var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string sql;
        if (isRpc)
        {
            var values = ReadRpc(payload, position, out var procedure);
            // Only sp_executesql can be called, either by its name or by the id 10. Any other
            // procedure gives error 2812 here, even one that a batch created, whereas SQL Server
            // would run a stored procedure that exists.
            if (procedure != "sp_executesql" && procedure != "10")
            {
                reply.Error(2812, 16, $"Could not find stored procedure '{procedure}'.");
                reply.Done(DoneError, 0, 0, 0xFE);
                return database;
            }
            sql = values[0].Value;
            foreach (var value in values.Skip(2)) parameters[value.Key] = value.Value;
        }
        else
        {
            sql = Encoding.Unicode.GetString(payload, position, payload.Length - position);
        }

        ushort status = 0;
        try
        {
            var outcome = _engine.Execute(database, sql, parameters);
            if (outcome.NewDatabase != null)
            {
                reply.EnvChange(1, outcome.NewDatabase, database);
                database = outcome.NewDatabase;
            }
            if (outcome.Result != null)
            {
                reply.Result(outcome.Result);
                outcome.RowCount = outcome.Result.Rows.Count;
            }
            if (outcome.RowCount.HasValue) status = DoneCount;
            if (isRpc)
            {
                reply.Done(status, 0xC1, outcome.RowCount ?? 0, 0xFF);
                reply.ReturnStatus(0);
                status = 0;
            }
            reply.Done(status, 0xC1, outcome.RowCount ?? 0, isRpc ? (byte)0xFE : (byte)0xFD);
        }
        catch (SqlFailure failure)
        {
            reply.Error(failure.Number, failure.Class, failure.Message);
            reply.Done(DoneError, 0, 0, isRpc ? (byte)0xFE : (byte)0xFD);
        }
        return database;
    }

    /// <summary>
    /// Reads an RPC request: the procedure's name (or id) and its parameters' names and values
    /// </summary>
    private static List<KeyValuePair<string, string>> ReadRpc(byte[] p, int i, out string procedure)
    {
        var nameLength = BitConverter.ToUInt16(p, i);
        i += 2;
        if (nameLength == 0xFFFF)
        {
            procedure = BitConverter.ToUInt16(p, i).ToString();
            i += 2;
        }
        else
        {
            procedure = Encoding.Unicode.GetString(p, i, nameLength * 2);
            i += nameLength * 2;
        }
        i += 2; // option flags
        var values = new List<KeyValuePair<string, string>>();
        while (i < p.Length && p[i] != 0x80 && p[i] != 0xFF)
        {
            var name = Encoding.Unicode.GetString(p, i + 1, p[i] * 2);
            i += 1 + p[i] * 2 + 1; // name, status flags
            var type = p[i++];
            string value;
            if (type == 0x26) // INTN
            {
                var length = p[i + 1];
                value = length == 0 ? null : length == 8 ? BitConverter.ToInt64(p, i + 2).ToString() : BitConverter.ToInt32(p, i + 2).ToString();
                i += 2 + length;
            }
            else if (type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF) // (N)VARCHAR, (N)CHAR
            {
                var maxLength = BitConverter.ToUInt16(p, i);
                i += 2 + 5;
                var bytes = new MemoryStream();
                var isNull = false;
                if (maxLength == 0xFFFF) // PLP: total length, then chunks ending with a zero-length one
                {
                    isNull = BitConverter.ToUInt64(p, i) == ulong.MaxValue;
                    i += 8;
                    while (!isNull)
                    {
                        var chunk = (int)BitConverter.ToUInt32(p, i);
                        i += 4;
                        if (chunk == 0) break;
                        bytes.Write(p, i, chunk);
                        i += chunk;
                    }
                }
                else
                {
                    var length = BitConverter.ToUInt16(p, i);
                    i += 2;
                    isNull = length == 0xFFFF;
                    if (!isNull) bytes.Write(p, i, length);
                    i += isNull ? 0 : length;
                }
                value = isNull ? null : (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(bytes.ToArray());
            }
            else
            {
                // An RPC parameter that is not INTN, (N)VARCHAR or (N)CHAR ends the connection
                // with an IOException, which Serve swallows. SQL Server accepts the other TDS
                // types.
                throw new IOException("Unsupported RPC parameter type " + type);
            }
            values.Add(new KeyValuePair<string, string>(name, value));
        }
        return values;
    }

    private static string LoginString(byte[] login, int offset)
    {
        return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, offset), BitConverter.ToUInt16(login, offset + 2) * 2);
    }

    private static byte[] PreLoginReply()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator; then their data
        byte[] options = { 0x00, 0x01, 0x02, 0x03, 0x04 };
        // The client's PRELOGIN options are never read. The ENCRYPTION answer is always "not
        // supported", whereas SQL Server negotiates encryption with the client.
        byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        var reply = new List<byte>();
        var offset = options.Length * 5 + 1;
        for (var i = 0; i < options.Length; i++)
        {
            reply.AddRange(new[] { options[i], (byte)(offset >> 8), (byte)offset, (byte)0, (byte)data[i].Length });
            offset += data[i].Length;
        }
        reply.Add(0xFF);
        foreach (var d in data) reply.AddRange(d);
        return reply.ToArray();
    }

    /// <summary>
    /// Reads one message, joining its packets; false at the end of the stream
    /// </summary>
    private static bool ReadMessage(Stream stream, out byte type, out byte status, out byte[] payload)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = status = 0;
        for (var first = true; ; first = false)
        {
            if (!ReadExactly(stream, header, header.Length))
            {
                payload = null;
                return false;
            }
            if (first)
            {
                type = header[0];
                status = header[1];
            }
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(stream, body, body.Length)) throw new IOException("Truncated packet");
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) break;
        }
        payload = message.ToArray();
        return true;
    }

    private static bool ReadExactly(Stream stream, byte[] buffer, int count)
    {
        for (var read = 0; read < count;)
        {
            var n = stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    /// <summary>
    /// Sends a reply split into packets of the session's packet size
    /// </summary>
    private static void Send(Stream stream, byte[] data, int packetSize)
    {
        var chunk = packetSize - 8;
        byte packetId = 1;
        for (var offset = 0; offset < data.Length || offset == 0; offset += chunk)
        {
            var length = Math.Min(chunk, data.Length - offset);
            var last = offset + length >= data.Length;
            var packet = new byte[length + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet, 0, packet.Length);
            if (last) break;
        }
        stream.Flush();
    }

    /// <summary>
    /// Writes the tokens of a reply
    /// </summary>
    private sealed class TokenWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public TokenWriter()
        {
            _writer = new BinaryWriter(_stream, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            return _stream.ToArray();
        }

        private void BVarChar(string s)
        {
            _writer.Write((byte)s.Length);
            _writer.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>
        /// Writes a token whose body is preceded by its USHORT length
        /// </summary>
        private void Sized(byte token, Action body)
        {
            _writer.Write(token);
            var start = _stream.Position;
            _writer.Write((ushort)0);
            body();
            var end = _stream.Position;
            _stream.Position = start;
            _writer.Write((ushort)(end - start - 2));
            _stream.Position = end;
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Sized(0xE3, () => { _writer.Write(type); BVarChar(newValue); BVarChar(oldValue); });
        }

        public void CollationChange()
        {
            Sized(0xE3, () => { _writer.Write((byte)7); _writer.Write((byte)5); _writer.Write(Collation); _writer.Write((byte)0); });
        }

        public void LoginAck()
        {
            Sized(0xAD, () =>
            {
                _writer.Write((byte)1);
                _writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar("Microsoft SQL Server");
                _writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
        }

        public void Error(int number, byte errorClass, string message)
        {
            Sized(0xAA, () =>
            {
                _writer.Write(number);
                _writer.Write((byte)1);
                _writer.Write(errorClass);
                _writer.Write((ushort)message.Length);
                _writer.Write(Encoding.Unicode.GetBytes(message));
                BVarChar("localhost");
                BVarChar(string.Empty);
                _writer.Write(1);
            });
        }

        public void ReturnStatus(int value)
        {
            _writer.Write((byte)0x79);
            _writer.Write(value);
        }

        public void Done(ushort status, ushort command, long rowCount, byte token = 0xFD)
        {
            _writer.Write(token);
            _writer.Write(status);
            _writer.Write(command);
            _writer.Write(rowCount);
        }

        /// <summary>
        /// Writes COLMETADATA and a ROW per row; "nvarchar", "int", "smallint", "tinyint" and "bit" columns
        /// </summary>
        public void Result(ResultSet result)
        {
            _writer.Write((byte)0x81);
            _writer.Write((ushort)result.Names.Length);
            for (var i = 0; i < result.Names.Length; i++)
            {
                _writer.Write(0); // user type
                _writer.Write((ushort)0x0001); // nullable
                switch (result.Types[i])
                {
                    case "nvarchar": _writer.Write((byte)0xE7); _writer.Write((ushort)256); _writer.Write(Collation); break;
                    case "bit": _writer.Write((byte)0x68); _writer.Write((byte)1); break;
                    default: _writer.Write((byte)0x26); _writer.Write(IntLength(result.Types[i])); break;
                }
                BVarChar(result.Names[i]);
            }
            foreach (var row in result.Rows)
            {
                _writer.Write((byte)0xD1);
                for (var i = 0; i < row.Length; i++)
                {
                    var value = row[i];
                    if (result.Types[i] == "nvarchar")
                    {
                        var bytes = value == null ? null : Encoding.Unicode.GetBytes((string)value);
                        _writer.Write(bytes == null ? (ushort)0xFFFF : (ushort)bytes.Length);
                        if (bytes != null) _writer.Write(bytes);
                    }
                    else if (value == null)
                    {
                        _writer.Write((byte)0);
                    }
                    else if (result.Types[i] == "bit")
                    {
                        _writer.Write((byte)1);
                        _writer.Write((bool)value ? (byte)1 : (byte)0);
                    }
                    else
                    {
                        var length = IntLength(result.Types[i]);
                        _writer.Write(length);
                        _writer.Write(BitConverter.GetBytes(Convert.ToInt32(value)), 0, length);
                    }
                }
            }
        }

        private static byte IntLength(string type)
        {
            return type == "int" ? (byte)4 : type == "smallint" ? (byte)2 : (byte)1;
        }
    }
}
