/*
 * Entity Framework 6 context for the indexing queue. It connects through the connection string
 * name from settings, with lazy loading turned off. A custom convention maps private properties
 * marked with Column, which is how IndexingQueueItem stores its reference text. The migrations
 * configuration lets the schema follow model changes automatically.
 */
using Dalnonix.Lorlatix.Client.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Validation;
using System.Linq;
using System.Reflection;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class LorlatixDbContext : DbContext
    {
        public LorlatixDbContext(ILorlatixSettingsProvider settingsProvider) : base(settingsProvider.GetSettings().DbConnectionStringName)
        {
            Configuration.LazyLoadingEnabled = false;
        }

        public DbSet<IndexingQueueItem> QueueItems { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Add(new NonPublicColumnAttributeConvention());
        }
    }

    // Required in order to support using Column attribute on private properties
    internal sealed class NonPublicColumnAttributeConvention : Convention
    {
        public NonPublicColumnAttributeConvention()
        {
            // For each type whose NonPublicProperties result is not null, every returned property
            // is mapped as a column.
            Types().Having(NonPublicProperties).Configure((config, properties) =>
            {
                foreach (var prop in properties)
                {
                    config.Property(prop);
                }
            });
        }

        private IEnumerable<PropertyInfo> NonPublicProperties(Type type)
        {
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty)
                .Where(propInfo => propInfo.GetCustomAttributes(typeof(ColumnAttribute), inherit: true).Length > 0)
                .ToArray();

            // Returning null rather than an empty array makes Having skip the type.
            return props.Length == 0 ? null : props;
        }
    }

    internal sealed class Configuration : DbMigrationsConfiguration<LorlatixDbContext>
    {
        public Configuration()
        {
            // Schema changes are applied by automatic migrations rather than by explicit migration
            // classes.
            AutomaticMigrationsEnabled = true;
        }
    }
}
