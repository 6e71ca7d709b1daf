// Stand-in for SQL Server, used because no SQL Server can run on these machines.
// One client connection: PRELOGIN, LOGIN7, then SQL batches, RPCs and attentions, each run on
// the connection's own PostgreSQL connection.
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

/// An error to report with a SQL Server error number.
sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number => number;
}

sealed partial class Session(TcpClient client, string pgBase)
{
    readonly TdsChannel channel = new(client.GetStream());
    NpgsqlConnection pg;
    NpgsqlTransaction tx; // open only while a procedure's refcursors are read
    string database, server;

    public async Task Run()
    {
        try
        {
            var msg = await channel.Read();
            if (msg?.Type != 18) return;
            await channel.Send(PreLoginReply());
            msg = await channel.Read();
            if (msg?.Type != 16 || !await Login(msg.Value.Body)) return;
            while ((msg = await channel.Read()) is var (type, status, body))
            {
                if ((status & 0x02) != 0) continue; // the client asked us to ignore this message
                var w = new TdsWriter();
                // This is only acknowledged: nothing in the PostgreSQL session, such as temporary
                // tables or settings, is reset, where SQL Server resets the session's state.
                if ((status & 0x18) != 0) w.EnvChange(18, [], []); // reset connection (a pooled connection reused): ack
                switch (type)
                {
                    case 1: await Batch(body, w); break;
                    case 3: await Rpc(body, w); break;
                    // Nothing is cancelled: each request has already run to its end before the
                    // next message is read, so the attention is only answered.
                    case 6: w.Done(0xFD, TdsWriter.DoneAttention, 0, 0); break;
                    default:
                        // Transaction manager requests, which SqlClient sends to begin, commit or
                        // roll back a transaction and which SQL Server serves, end up here and are
                        // refused.
                        w.Error(50000, 16, $"TDS message type {type} is not supported by the SQL Server stand-in", server, "");
                        w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                        break;
                }
                await channel.Send(w.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"connection failed: {e}"); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    static byte[] PreLoginReply()
    {
        (byte Option, byte[] Data)[] options =
        [
            (0, [15, 0, 0x07, 0xD0, 0, 0]), // VERSION 15.0.2000
            (1, [2]),                        // ENCRYPTION: ENCRYPT_NOT_SUP
            (2, [0]),                        // INSTOPT
            (3, []),                         // THREADID
            (4, [0]),                        // MARS off
        ];
        var w = new TdsWriter();
        int offset = options.Length * 5 + 1;
        foreach (var (option, data) in options)
        {
            w.U8(option); w.U8(offset >> 8); w.U8(offset); w.U8(data.Length >> 8); w.U8(data.Length);
            offset += data.Length;
        }
        w.U8(0xFF);
        foreach (var (_, data) in options) w.Write(data);
        return w.ToArray();
    }

    async Task<bool> Login(byte[] b)
    {
        // LOGIN7 keeps (offset, length in characters) pairs at fixed places in its header.
        string Field(int at, bool password = false)
        {
            var s = b.AsSpan(BitConverter.ToUInt16(b, at), BitConverter.ToUInt16(b, at + 2) * 2).ToArray();
            if (password)
                for (int i = 0; i < s.Length; i++) { int x = s[i] ^ 0xA5; s[i] = (byte)(x << 4 | x >> 4); }
            return Encoding.Unicode.GetString(s);
        }
        int packetSize = BitConverter.ToInt32(b, 8);
        bool featureExt = (b[27] & 0x10) != 0;
        string user = Field(40), password = Field(44, password: true);
        server = Field(52);
        database = Field(68);

        var w = new TdsWriter();
        try
        {
            var csb = new NpgsqlConnectionStringBuilder(pgBase) { Username = user, Password = password };
            if (database != "") csb.Database = database;
            pg = new NpgsqlConnection(csb.ConnectionString);
            await pg.OpenAsync();
        }
        catch (Exception e)
        {
            string message = $"Login failed for user '{user}'. {(e is PostgresException p ? p.MessageText : e.Message)}";
            Console.Error.WriteLine(message);
            w.Error(18456, 14, message, server, "");
            w.Done(0xFD, TdsWriter.DoneError, 0, 0);
            await channel.Send(w.ToArray());
            return false;
        }
        database = pg.Database;
        packetSize = packetSize is >= 512 and <= 32767 ? packetSize : 4096;
        w.EnvChange(1, database, "master");
        w.EnvChange(7, TdsType.DefaultCollation, []);
        w.EnvChange(2, "us_english", "");
        w.Sized(0xAD, a => // LOGINACK: SQL_TSQL, TDS 7.4, program name and version
        {
            a.U8(1); a.Write(new byte[] { 0x74, 0, 0, 4 }); a.BVarChar("Microsoft SQL Server"); a.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        });
        w.EnvChange(4, packetSize.ToString(), "4096");
        if (featureExt) { w.U8(0xAE); w.U8(0xFF); } // FEATUREEXTACK: no optional features
        w.Done(0xFD, 0, 0, 0);
        await channel.Send(w.ToArray());
        channel.PacketSize = packetSize;
        return true;
    }

    // SET options that SqlClient or T-SQL habits send on their own; PostgreSQL has no use for them.
    static readonly Regex SessionSettings = new(
        @"^\s*((set\s+(nocount|ansi_\w+|textsize|fmtonly|no_browsetable|arithabort|concat_null_yields_null|quoted_identifier|" +
        @"xact_abort|language|dateformat|implicit_transactions|cursor_close_on_commit|numeric_roundabort|deadlock_priority|lock_timeout)\b[^;]*" +
        @"|use\s+[^;]*)(;|\s)*)+$", RegexOptions.IgnoreCase);

    async Task Batch(byte[] body, TdsWriter w)
    {
        var r = new TdsReader(body);
        r.SkipAllHeaders();
        int start = (int)r.BaseStream.Position;
        string sql = Encoding.Unicode.GetString(body, start, body.Length - start);
        // Matching SET and USE statements are accepted and do nothing: after SET NOCOUNT ON, row
        // counts still come back, and USE leaves the database as it was.
        if (SessionSettings.IsMatch(sql)) { w.Done(0xFD, 0, 0, 0); return; }
        try
        {
            // A batch that is only a procedure's name (optionally after EXEC) runs it, as in T-SQL.
            if (Regex.Match(sql, @"^\s*(?:exec(?:ute)?\s+)?([\w.\[\]]+)\s*;?\s*$", RegexOptions.IgnoreCase) is { Success: true } bare
                && !Regex.IsMatch(bare.Groups[1].Value, @"^(begin|commit|rollback|end|checkpoint|vacuum|analyze|reset|discard|abort|start)$", RegexOptions.IgnoreCase))
            {
                await Call(bare.Groups[1].Value, new List<Param>(), w);
                w.Done(0xFD, 0, 0, 0);
                return;
            }
            await using var cmd = new NpgsqlCommand(sql, pg, tx);
            long rows = await RunSql(cmd, w, 0xFD);
            w.Done(0xFD, rows >= 0 ? TdsWriter.DoneCount : 0, 0, Math.Max(rows, 0));
        }
        catch (Exception e)
        {
            await Fail(e, w, "");
            w.Done(0xFD, TdsWriter.DoneError, 0, 0);
        }
    }

    /// Runs a command and sends each of its result sets; returns the rows affected (-1 if none).
    static async Task<long> RunSql(NpgsqlCommand cmd, TdsWriter w, byte doneToken)
    {
        await using var rd = await cmd.ExecuteReaderAsync();
        do
        {
            if (rd.FieldCount > 0) await SendResultSet(rd, w, doneToken);
        } while (await rd.NextResultAsync());
        return rd.RecordsAffected;
    }

    static async Task SendResultSet(NpgsqlDataReader rd, TdsWriter w, byte doneToken)
    {
        var rows = new List<object[]>();
        while (await rd.ReadAsync())
        {
            var row = new object[rd.FieldCount];
            rd.GetValues(row);
            rows.Add(row);
        }
        var names = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToArray();
        var types = Enumerable.Range(0, rd.FieldCount)
            .Select(i => TdsType.ForColumn(rd.GetFieldType(i), rd.GetDataTypeName(i), rows.Select(row => row[i])))
            .ToArray();
        w.ResultSet(names, types, rows, doneToken);
    }

    async Task EndTransaction(bool commit)
    {
        if (tx == null) return;
        var t = tx;
        tx = null;
        if (commit) await t.CommitAsync(); else await t.RollbackAsync();
        await t.DisposeAsync();
    }

    /// Reports an exception as an ERROR token and leaves the PostgreSQL connection usable.
    async Task Fail(Exception e, TdsWriter w, string proc)
    {
        // PostgreSQL and other errors all go out as number 50000 with severity 16, unlike SQL
        // Server's own numbers and severities; only a SqlError keeps its number, and the severity
        // is always 16.
        var (number, message) = e switch
        {
            PostgresException p => (50000, p.MessageText),
            SqlError s => (s.Number, s.Message),
            _ => (50000, e.Message),
        };
        Console.Error.WriteLine($"[{database}] {proc}: {message}");
        w.Error(number, 16, message, server, proc);
        try
        {
            await EndTransaction(commit: false);
            if (pg.State != ConnectionState.Open) { await pg.CloseAsync(); await pg.OpenAsync(); }
        }
        catch (Exception again) { Console.Error.WriteLine($"[{database}] could not recover the connection: {again.Message}"); }
    }
}
