// Stands in for an EF6 PostgreSQL provider: the configuration a host gives EF6 to use it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using Npgsql;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Registers provider "Npgsql", a default connection factory that builds NpgsqlConnections,
    /// and NullDatabaseInitializer for every context (the table comes from a schema script).
    /// </summary>
    public class NpgsqlEfConfiguration : DbConfiguration
    {
        public const string ProviderName = "Npgsql";
        private static readonly object Gate = new object();
        private static bool _registered;

        public NpgsqlEfConfiguration()
        {
            SetProviderFactory(ProviderName, NpgsqlFactory.Instance);
            SetProviderServices(ProviderName, NpgsqlEfServices.Instance);
            SetDefaultConnectionFactory(new NpgsqlEfConnectionFactory());
            AddDependencyResolver(new NullInitializerResolver());
        }

        /// <summary>Makes this the configuration of the process; call once at start, before any context is used. Safe to call again.</summary>
        public static void Register()
        {
            lock (Gate)
            {
                if (_registered) return;
                DbConfiguration.SetConfiguration(new NpgsqlEfConfiguration());
                _registered = true;
            }
        }

        private sealed class NullInitializerResolver : IDbDependencyResolver
        {
            public object GetService(Type type, object key) =>
                type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDatabaseInitializer<>)
                    ? Activator.CreateInstance(typeof(NullDatabaseInitializer<>).MakeGenericType(type.GetGenericArguments()))
                    : null;

            public IEnumerable<object> GetServices(Type type, object key)
            {
                var service = GetService(type, key);
                return service == null ? Array.Empty<object>() : new[] { service };
            }
        }
    }

    /// <summary>
    /// Used when EF finds no connection string of that name in the program's config. Resolves, in order:
    /// the LORLATIX_DB environment variable; ConfigurationManager.ConnectionStrings[name]; the text itself when it is a connection string.
    /// </summary>
    public class NpgsqlEfConnectionFactory : IDbConnectionFactory
    {
        public const string EnvironmentVariable = "LORLATIX_DB";

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var text = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrWhiteSpace(text))
            {
                var name = nameOrConnectionString.StartsWith("name=", StringComparison.OrdinalIgnoreCase) ? nameOrConnectionString.Substring(5).Trim() : nameOrConnectionString;
                text = ConfigurationManager.ConnectionStrings[name]?.ConnectionString
                    ?? (name.Contains('=') ? name : throw new InvalidOperationException(
                        $"No connection string '{name}': set {EnvironmentVariable} or add it to the program's config."));
            }
            return new NpgsqlConnection(text);
        }
    }
}
