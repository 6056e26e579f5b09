// Stand-in for FbConnection.GetPooledConnectionCount, which iU1_Table.Connection() calls and which
// FirebirdSql.Data.FirebirdClient 10.3.4 does not have. A C# 14 static extension member, so that call compiles as it is.
// It counts the connections, idle and in use, that the client's own pool (internal in 10.3.4, read here by reflection)
// holds for the connection's connection string, and 0 where there is no such pool.
using System.Collections;
using System.Reflection;

namespace FirebirdSql.Data.FirebirdClient
{
    public static class FbConnectionPoolCount
    {
        const BindingFlags AnyMember = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        extension(FbConnection)
        {
            public static int GetPooledConnectionCount(FbConnection connection)
            {
                object manager = Read(typeof(FbConnection).Assembly.GetType("FirebirdSql.Data.FirebirdClient.FbConnectionPoolManager"), null, "Instance");
                object options = Read(typeof(FbConnection), connection, "ConnectionOptions");
                string key = (string)Read(options.GetType(), options, "NormalizedConnectionString");
                object pool = ((IDictionary)Read(manager.GetType(), manager, "_pools"))[key];
                if (pool == null) return 0;
                lock (Read(pool.GetType(), pool, "_syncRoot"))
                {
                    return ((ICollection)Read(pool.GetType(), pool, "_available")).Count + ((ICollection)Read(pool.GetType(), pool, "_busy")).Count;
                }
            }
        }

        static object Read(System.Type type, object target, string name)
        {
            PropertyInfo property = type.GetProperty(name, AnyMember);
            return property != null ? property.GetValue(target) : type.GetField(name, AnyMember).GetValue(target);
        }
    }
}
