// 替身：SqlSugar ORM（无包源提供）的最小替代，只含本项目调用的成员，经 Microsoft.Data.Sqlite 读写 SQLite。
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar;

/// <summary>实体对应的表</summary>
public class SugarTable(string tableName) : Attribute { public string TableName => tableName; }

/// <summary>数据库客户端</summary>
public interface ISqlSugarClient
{
    SugarSet<T> Queryable<T>() where T : class, new();
    SugarSet<T> Insertable<T>(T row) where T : class, new();
    SugarSet<T> Updateable<T>() where T : class, new();
    SugarSet<T> Updateable<T>(T row) where T : class, new();
    SugarSet<T> Deleteable<T>() where T : class, new();
}

/// <summary>SQLite 客户端：每个 [SugarTable] 类一张表，首次使用时创建</summary>
public class SqlSugarClient(string connectionString) : ISqlSugarClient
{
    static readonly Lock Gate = new();
    static long lastId;

    SugarSet<T> ISqlSugarClient.Queryable<T>() => new(this, 'q');
    SugarSet<T> ISqlSugarClient.Insertable<T>(T row) => new(this, 'i', row);
    SugarSet<T> ISqlSugarClient.Updateable<T>() => new(this, 'u');
    SugarSet<T> ISqlSugarClient.Updateable<T>(T row) => new(this, 'u', row);
    SugarSet<T> ISqlSugarClient.Deleteable<T>() => new(this, 'd');

    /// <summary>
    /// Ids come from a tick-based counter here, unlike SqlSugar's ExecuteReturnSnowflakeId, which
    /// takes them from its snowflake id generator.
    /// </summary>
    internal static long NextId() { lock (Gate) return lastId = Math.Max(lastId + 1, DateTime.UtcNow.Ticks); }

    /// 建表后执行 sql（{0} 表名，{1} 列名，{2} 参数名，{3} 列=参数），row 的各列作参数
    R Run<R>(Type type, string sql, object? row, Func<SqliteCommand, PropertyInfo[], R> execute)
    {
        while (type.GetCustomAttribute<SugarTable>(false) == null) type = type.BaseType!;
        var table = type.GetCustomAttribute<SugarTable>()!.TableName;
        var columns = type.GetProperties();
        var names = string.Join(",", columns.Select(p => p.Name));
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"CREATE TABLE IF NOT EXISTS {table} ({names});"
            + string.Format(sql, table, names, "@" + names.Replace(",", ",@"), string.Join(",", columns.Select(p => $"{p.Name}=@{p.Name}")));
        if (row != null) foreach (var p in columns) command.Parameters.AddWithValue("@" + p.Name, p.GetValue(row) ?? DBNull.Value);
        return execute(command, columns);
    }

    internal List<T> Read<T>() where T : new() => Run(typeof(T), "SELECT * FROM {0}", null, (command, columns) =>
    {
        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read())
        {
            var row = new T();
            foreach (var p in columns)
                p.SetValue(row, reader[p.Name] is DBNull ? null : Convert.ChangeType(reader[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType, CultureInfo.InvariantCulture));
            rows.Add(row);
        }
        return rows;
    });

    internal int Write(object row, char kind) => Run(row.GetType(), kind switch
    {
        'i' => "INSERT INTO {0} ({1}) VALUES ({2})",
        'u' => "UPDATE {0} SET {3} WHERE Id=@Id",
        _ => "DELETE FROM {0} WHERE Id=@Id"
    }, row, (command, _) => command.ExecuteNonQuery());
}

/// <summary>查询、插入、更新或删除；Where 条件在读回的行上求值</summary>
public class SugarSet<T>(SqlSugarClient db, char kind, T? row = null) where T : class, new()
{
    readonly List<Func<T, bool>> filters = [];
    readonly List<(PropertyInfo Column, Func<T, object?> Value)> sets = [];

    public SugarSet<T> Where(Expression<Func<T, bool>> condition) { filters.Add(condition.Compile()); return this; }

    public SugarSet<T> SetColumns(Expression<Func<T, bool>> assignment)
    {
        var body = (BinaryExpression)assignment.Body;
        sets.Add(((PropertyInfo)((MemberExpression)body.Left).Member,
            Expression.Lambda<Func<T, object?>>(Expression.Convert(body.Right, typeof(object)), assignment.Parameters).Compile()));
        return this;
    }

    public List<T> ToList() => row != null ? [row] : db.Read<T>().Where(r => filters.All(f => f(r))).ToList();
    public T? First() => ToList().FirstOrDefault();
    /// <summary>
    /// Reads the whole table and counts in memory, where SqlSugar sends a COUNT query to the
    /// database.
    /// </summary>
    public int Count() => ToList().Count;

    public int ExecuteCommand()
    {
        var rows = ToList();
        foreach (var r in rows)
        {
            foreach (var (column, value) in sets) column.SetValue(r, value(r));
            db.Write(r, kind);
        }
        return rows.Count;
    }

    public long ExecuteReturnSnowflakeId()
    {
        var id = SqlSugarClient.NextId();
        typeof(T).GetProperty("Id")!.SetValue(row, id);
        db.Write(row!, kind);
        return id;
    }
}
