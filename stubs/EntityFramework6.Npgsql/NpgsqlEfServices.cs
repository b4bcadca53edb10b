// Stands in for an EF6 PostgreSQL provider: provider services and the provider manifest.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace EntityFramework6.Npgsql
{
    /// <summary>EF6 provider services for provider "Npgsql": builds commands from EF's command trees (see NpgsqlEfSql).</summary>
    public sealed class NpgsqlEfServices : DbProviderServices
    {
        public static readonly NpgsqlEfServices Instance = new NpgsqlEfServices();

        private NpgsqlEfServices() { }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree) =>
            CreateCommandDefinition(NpgsqlEfSql.Build(commandTree));

        // Answered without opening the connection.
        protected override string GetDbProviderManifestToken(DbConnection connection) => NpgsqlEfManifest.Token;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => NpgsqlEfManifest.Instance;

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value) =>
            parameter.Value = NpgsqlEfSql.ToDb(value);
    }

    /// <summary>The store types this provider knows: text, uuid, timestamptz, int4, int8, bool.</summary>
    internal sealed class NpgsqlEfManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "15";
        public static readonly NpgsqlEfManifest Instance = new NpgsqlEfManifest();

        private const string Xml =
            "<ProviderManifest Namespace='Npgsql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>" +
            "<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/>" +
            "<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>" +
            "<Type Name='uuid' PrimitiveTypeKind='Guid'/>" +
            "<Type Name='timestamptz' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision DefaultValue='6' Constant='true'/></FacetDescriptions></Type>" +
            "<Type Name='int4' PrimitiveTypeKind='Int32'/><Type Name='int8' PrimitiveTypeKind='Int64'/><Type Name='bool' PrimitiveTypeKind='Boolean'/>" +
            "</Types></ProviderManifest>";

        private static readonly Dictionary<PrimitiveTypeKind, string> StoreNames = new Dictionary<PrimitiveTypeKind, string>
        {
            [PrimitiveTypeKind.String] = "text", [PrimitiveTypeKind.Guid] = "uuid", [PrimitiveTypeKind.DateTime] = "timestamptz",
            [PrimitiveTypeKind.Int32] = "int4", [PrimitiveTypeKind.Int64] = "int8", [PrimitiveTypeKind.Boolean] = "bool",
        };

        private NpgsqlEfManifest() : base(XmlReader.Create(new StringReader(Xml))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType) =>
            Usage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));

        /// <summary>
        /// Decimal, Double, Single, Byte, Int16, Binary, Time and DateTimeOffset members have no
        /// store type here and throw, whereas Npgsql's provider maps them to numeric, float8, bytea
        /// and the like.
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            if (edmType.EdmType is PrimitiveType p && StoreNames.TryGetValue(p.PrimitiveTypeKind, out var name))
                return Usage(StoreTypeNameToStorePrimitiveType[name]);
            throw new NotSupportedException($"Type {edmType.EdmType.Name} is not supported by this EF6 provider stand-in.");
        }

        /// <summary>
        /// Every request throws, so EF's reads of the store schema, such as database-first model
        /// generation, fail here; Npgsql's manifest answers them with its schema documents.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) =>
            throw new NotSupportedException($"{informationType} is not supported by this EF6 provider stand-in.");

        private static TypeUsage Usage(PrimitiveType type) => type.PrimitiveTypeKind == PrimitiveTypeKind.String
            ? TypeUsage.CreateStringTypeUsage(type, isUnicode: true, isFixedLength: false)
            : TypeUsage.CreateDefaultTypeUsage(type);
    }
}
