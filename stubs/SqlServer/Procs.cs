// Stand-in for SQL Server, used because no SQL Server can run on these machines.
// RPC requests: stored procedure X runs as the PostgreSQL function "X" (see README.md for how
// its results come back); sp_executesql runs its text with the parameters as $1, $2, ...
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

sealed record Param(string Name, bool Output, bool UseDefault, TdsType Type, object Value, int Ordinal);

/// A function argument: name, mode (i, o, b = inout, v = variadic, t = table column), type to cast to.
sealed record Arg(string Name, char Mode, string Type);

sealed record Proc(string Name, Arg[] Args, string ReturnType, char ReturnTypeKind, bool ReturnsSet, int Defaults);

sealed partial class Session
{
    static readonly ConcurrentDictionary<(string Database, string Name), Proc> Procs = new();

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    static bool Same(string argName, string paramName) => string.Equals(argName, paramName.TrimStart('@'), StringComparison.OrdinalIgnoreCase);

    async Task Rpc(byte[] body, TdsWriter w)
    {
        var r = new TdsReader(body);
        r.SkipAllHeaders();
        var calls = new List<(string Name, List<Param> Params)>();
        try
        {
            while (r.More)
            {
                int n = r.ReadUInt16();
                // Only procedure id 10 is known; any other well-known id that SQL Server serves,
                // such as sp_prepare or sp_execute, becomes a name no function matches and ends in
                // error 2812.
                string name = n != 0xFFFF ? r.Chars(n) : r.ReadUInt16() is var id && id == 10 ? "sp_executesql" : $"procedure id {id}";
                // The flags are dropped, so result sets always carry column metadata, even when
                // the client asks SQL Server to leave it out.
                r.ReadUInt16(); // option flags
                var ps = new List<Param>();
                while (r.More && r.Peek() is not (0xFF or 0xFE or 0x80))
                {
                    string pname = r.BVarChar();
                    byte status = r.ReadByte();
                    var type = TdsType.ReadInfo(r);
                    ps.Add(new Param(pname, (status & 1) != 0, (status & 2) != 0, type, type.ReadValue(r), ps.Count));
                }
                if (r.More) r.ReadByte(); // batch separator
                calls.Add((name, ps));
            }
        }
        catch (Exception e)
        {
            await Fail(e, w, calls.Count > 0 ? calls[^1].Name : "");
            w.Done(0xFE, TdsWriter.DoneError, 0, 0);
            return;
        }
        for (int i = 0; i < calls.Count; i++)
        {
            int more = i < calls.Count - 1 ? TdsWriter.DoneMore : 0;
            var (name, ps) = calls[i];
            try
            {
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) await ExecuteSql(ps, w);
                else await Call(name, ps, w);
                w.Done(0xFE, more, 0, 0);
            }
            catch (Exception e)
            {
                Procs.TryRemove((database, ProcName(name)), out _); // look it up again next time
                await Fail(e, w, name);
                w.Done(0xFE, TdsWriter.DoneError | more, 0, 0);
            }
        }
    }

    /// sp_executesql: @stmt, the parameter declarations, then the parameters by name.
    async Task ExecuteSql(List<Param> ps, TdsWriter w)
    {
        var args = ps.Skip(1).Where(p => p.Name != "").ToList();
        string sql = Regex.Replace((string)ps[0].Value, @"'(?:[^']|'')*'|""[^""]*""|@\w+", m =>
            m.Value[0] == '@' && args.FindIndex(p => Same(p.Name.TrimStart('@'), m.Value)) is var k && k >= 0 ? "$" + (k + 1) : m.Value);
        await using var cmd = new NpgsqlCommand(sql, pg, tx);
        foreach (var p in args) cmd.Parameters.Add(new NpgsqlParameter { Value = p.Value });
        long rows = await RunSql(cmd, w, 0xFF);
        if (rows >= 0) w.Done(0xFF, TdsWriter.DoneMore | TdsWriter.DoneCount, 0, rows);
        w.U8(0x79); w.Write(0); // RETURNSTATUS
    }

    /// <summary>
    /// Only the last dotted part counts, with brackets or quotes stripped: [dbo].[GetOrders] and
    /// other.GetOrders both look up GetOrders among the visible functions, where SQL Server
    /// resolves the name within the given schema.
    /// </summary>
    static string ProcName(string rpcName) => Regex.Replace(rpcName.Split('.')[^1], @"^\[(.*)\]$|^""(.*)""$", "$1$2");

    async Task<Proc> Lookup(string name)
    {
        const string sql = """
            SELECT p.proname, coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], '{}'),
                   array(SELECT quote_ident(n.nspname) || '.' || quote_ident(t.typname)
                         FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY a(type, i)
                         JOIN pg_type t ON t.oid = a.type JOIN pg_namespace n ON n.oid = t.typnamespace ORDER BY a.i),
                   rt.typname::text, rt.typtype::text, p.proretset, p.pronargdefaults
            FROM pg_proc p JOIN pg_type rt ON rt.oid = p.prorettype
            WHERE lower(p.proname) = lower($1) AND p.prokind = 'f' AND pg_function_is_visible(p.oid)
            ORDER BY p.proname = $1 DESC, p.pronargs DESC LIMIT 1
            """;
        await using var cmd = new NpgsqlCommand(sql, pg, tx) { Parameters = { new() { Value = name } } };
        await using var rd = await cmd.ExecuteReaderAsync();
        if (!await rd.ReadAsync()) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        var names = rd.GetFieldValue<string[]>(1);
        var modes = rd.GetFieldValue<string[]>(2);
        var args = rd.GetFieldValue<string[]>(3)
            .Select((type, i) => new Arg(i < names.Length ? names[i] : "", modes.Length > 0 ? modes[i][0] : 'i', type)).ToArray();
        return new Proc(rd.GetString(0), args, rd.GetString(4), rd.GetString(5)[0], rd.GetBoolean(6), rd.GetInt16(7));
    }

    async Task Call(string rpcName, List<Param> ps, TdsWriter w)
    {
        string name = ProcName(rpcName);
        if (!Procs.TryGetValue((database, name), out var proc)) Procs[(database, name)] = proc = await Lookup(name);

        // The call in named notation: "X"("arg" => $1::type, ...); arguments left out take their defaults.
        var inputs = proc.Args.Where(a => a.Mode is 'i' or 'b' or 'v').ToList();
        await using var cmd = new NpgsqlCommand { Connection = pg, Transaction = tx };
        var named = new List<string>();
        var supplied = new HashSet<Arg>();
        foreach (var p in ps)
        {
            var arg = p.Name == "" ? inputs.ElementAtOrDefault(p.Ordinal) : proc.Args.FirstOrDefault(a => a.Mode != 't' && Same(a.Name, p.Name));
            if (arg == null)
                throw ps.Count > proc.Args.Count(a => a.Mode != 't')
                    ? new SqlError(8144, $"Procedure or function {name} has too many arguments specified.")
                    : new SqlError(8145, $"{p.Name} is not a parameter for procedure {name}.");
            if (arg.Mode == 'o' || p.UseDefault) continue;
            cmd.Parameters.Add(new NpgsqlParameter { Value = p.Value });
            named.Add($"{Quote(arg.Name)} => ${cmd.Parameters.Count}::{arg.Type}");
            supplied.Add(arg);
        }
        var missing = inputs.Take(inputs.Count - proc.Defaults).FirstOrDefault(a => !supplied.Contains(a));
        if (missing != null)
            throw new SqlError(201, $"Procedure or function '{name}' expects parameter '@{missing.Name}', which was not supplied.");
        string call = $"{Quote(proc.Name)}({string.Join(", ", named)})";

        int status = 0;
        var outValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        bool hasOutArgs = proc.Args.Any(a => a.Mode is 'o' or 'b');
        if (proc.ReturnType == "refcursor")
        {
            // Each cursor becomes a result set; cursors live only inside a transaction.
            cmd.Transaction = tx = await pg.BeginTransactionAsync();
            cmd.CommandText = $"SELECT * FROM {call}";
            var cursors = new List<string>();
            await using (var rd = await cmd.ExecuteReaderAsync())
                while (await rd.ReadAsync())
                    if (!rd.IsDBNull(0)) cursors.Add(rd.GetString(0));
            foreach (var cursor in cursors)
            {
                await using var fetch = new NpgsqlCommand($"FETCH ALL FROM {Quote(cursor)}", pg, tx);
                await using var rd = await fetch.ExecuteReaderAsync();
                await SendResultSet(rd, w, 0xFF);
            }
            await EndTransaction(commit: true);
        }
        else if (proc.ReturnsSet || proc.ReturnTypeKind == 'c' || !hasOutArgs && proc.ReturnType is not ("void" or "int2" or "int4" or "int8"))
        {
            cmd.CommandText = $"SELECT * FROM {call}";
            await RunSql(cmd, w, 0xFF);
        }
        else if (hasOutArgs)
        {
            cmd.CommandText = $"SELECT * FROM {call}";
            await using var rd = await cmd.ExecuteReaderAsync();
            if (await rd.ReadAsync())
                for (int i = 0; i < rd.FieldCount; i++) outValues[rd.GetName(i)] = rd.GetValue(i);
        }
        else
        {
            cmd.CommandText = $"SELECT {call}";
            var value = await cmd.ExecuteScalarAsync();
            if (proc.ReturnType != "void" && value is not (null or DBNull)) status = Convert.ToInt32(value);
        }

        w.U8(0x79); w.Write(status); // RETURNSTATUS
        foreach (var p in ps.Where(p => p.Output))
        {
            var type = p.Type.ForOutput();
            w.U8(0xAC); w.U16(p.Ordinal); w.BVarChar(p.Name); w.U8(1); w.Write(0); w.U16(0); // RETURNVALUE
            type.WriteInfo(w);
            type.WriteValue(w, outValues.TryGetValue(p.Name.TrimStart('@'), out var v) ? v : p.Value);
        }
    }
}
