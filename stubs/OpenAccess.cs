// Stand-in for the ORM of Program.cs, as SQL Server can't be had here: rows go to a SQLite file through Dapper.
namespace Telerik.OpenAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;

    using Dapper;
    using Microsoft.Data.Sqlite;
    using Telerik.OpenAccess.Metadata;
    using Telerik.OpenAccess.Metadata.Fluent;

    public class BackendConfiguration
    {
        public string Backend { get; set; }
    }

    public class SchemaUpdateProperties
    {
    }

    public class OpenAccessContext : IDisposable
    {
        internal readonly SqliteConnection Connection;
        internal readonly IList<MappingConfiguration> Mappings;
        private readonly List<object> added = new List<object>();

        /// <summary>
        /// The backend configuration is ignored in this stub, and rows always go to a SQLite file
        /// named after the initial catalog, unlike OpenAccess, which uses that configuration to
        /// choose the database backend.
        /// </summary>
        public OpenAccessContext(string connectionString, BackendConfiguration backendConfiguration, FluentMetadataSource metadataSource)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder() { ConnectionString = connectionString };
            this.Connection = new SqliteConnection(new SqliteConnectionStringBuilder() { DataSource = Path.GetFullPath(builder["initial catalog"] + ".db") }.ToString());
            this.Mappings = metadataSource.Mappings;
        }

        public SchemaHandler GetSchemaHandler()
        {
            return new SchemaHandler(this);
        }

        public void Add(object entity)
        {
            this.added.Add(entity);
        }

        public void SaveChanges()
        {
            foreach (object entity in this.added)
            {
                MappingConfiguration mapping = this.Mappings.First(m => m.Type == entity.GetType());
                string values = string.Join(", ", mapping.Columns.Values.Select(p => p == mapping.Identity ? $"NULLIF(@{p}, 0)" : "@" + p));
                this.Connection.Execute($"INSERT INTO {mapping.Table} ({string.Join(", ", mapping.Columns.Keys)}) VALUES ({values})", entity);
            }

            this.added.Clear();
        }

        public void Dispose()
        {
            this.Connection.Dispose();
        }

        protected IQueryable<T> GetAll<T>()
        {
            MappingConfiguration mapping = this.Mappings.First(m => m.Type == typeof(T));
            string columns = string.Join(", ", mapping.Columns.Select(c => c.Key + " AS " + c.Value));
            return this.Connection.Query<T>($"SELECT {columns} FROM {mapping.Table}").AsQueryable();
        }
    }

    public class SchemaHandler(OpenAccessContext context)
    {
        public bool DatabaseExists()
        {
            return File.Exists(context.Connection.DataSource);
        }

        /// <summary>
        /// This stub only opens the connection, which makes SQLite create the file, whereas
        /// OpenAccess creates the database on the server.
        /// </summary>
        public void CreateDatabase()
        {
            context.Connection.Open();
        }

        public string CreateDDLScript()
        {
            return this.Script(new string[0]);
        }

        /// <summary>
        /// The update properties are ignored here, and only tables missing from the file get a
        /// CREATE TABLE; existing tables' columns are never compared, unlike OpenAccess, which also
        /// scripts changes to them.
        /// </summary>
        public string CreateUpdateDDLScript(SchemaUpdateProperties properties)
        {
            return this.Script(context.Connection.Query<string>("SELECT name FROM sqlite_master"));
        }

        public void ExecuteDDLScript(string script)
        {
            context.Connection.Execute(script);
        }

        private string Script(IEnumerable<string> tables)
        {
            return string.Concat(context.Mappings.Where(m => !tables.Contains(m.Table)).Select(m => $"CREATE TABLE {m.Table} ({string.Join(", ", m.Columns.Select(c => c.Key + (m.Type.GetProperty(c.Value).PropertyType == typeof(string) ? " varchar(255)" : " integer") + (c.Value == m.Identity ? " PRIMARY KEY" : "")))});\n"));
        }
    }
}

namespace Telerik.OpenAccess.Metadata
{
    using System.Collections.Generic;

    public abstract class MappingConfiguration
    {
        internal System.Type Type;
        internal string Table;
        internal Dictionary<string, string> Columns;
        internal string Identity;
    }
}

namespace Telerik.OpenAccess.Metadata.Fluent
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using Telerik.OpenAccess.Metadata.Fluent.Advanced;

    public abstract class FluentMetadataSource
    {
        private IList<MappingConfiguration> mappings;

        internal IList<MappingConfiguration> Mappings => this.mappings ??= this.PrepareMapping();

        protected abstract IList<MappingConfiguration> PrepareMapping();
    }

    public class MappingConfiguration<T> : MappingConfiguration
    {
        public MappingConfiguration()
        {
            this.Type = typeof(T);
        }

        public MappingConfiguration<T> MapType<TColumns>(Expression<Func<T, TColumns>> columns)
        {
            NewExpression body = (NewExpression)columns.Body;
            this.Columns = body.Members.Zip(body.Arguments).ToDictionary(c => c.First.Name, c => ((MemberExpression)c.Second).Member.Name);
            return this;
        }

        public void ToTable(string table)
        {
            this.Table = table;
        }

        public PropertyConfiguration HasProperty<TProperty>(Expression<Func<T, TProperty>> property)
        {
            return new PropertyConfiguration(this, ((MemberExpression)property.Body).Member.Name);
        }
    }
}

namespace Telerik.OpenAccess.Metadata.Fluent.Advanced
{
    public class PropertyConfiguration(MappingConfiguration mapping, string property)
    {
        public void IsIdentity()
        {
            mapping.Identity = property;
        }
    }
}
