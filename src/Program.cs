/*
 * Creates or updates a SQL Server database schema from a fluent mapping, then stores one row
 * through a Telerik OpenAccess context. Main opens a MyFluentContext, which hands its connection
 * string, an mssql backend configuration and a shared MyFluentMetadataSource to the base context.
 * The metadata source maps MyFirstPersistentClass to the FirstPersistentTypes table, so the schema
 * step runs before the insert that needs that table.
 */
namespace FluentMappingModel1
{
    using System.Collections.Generic;

    using Telerik.OpenAccess;
    using Telerik.OpenAccess.Metadata;
    using Telerik.OpenAccess.Metadata.Fluent;
    using Telerik.OpenAccess.Metadata.Fluent.Advanced;

    internal class Program
    {
        private static void Main(string[] args)
        {
            using (MyFluentContext context = new MyFluentContext())
            {
                string schemaDefinition = null;
                // A missing database gets a full creation script, while an existing one gets only
                // the DDL needed to bring it in line with the mapping.
                if (!context.GetSchemaHandler().DatabaseExists())
                {
                    context.GetSchemaHandler().CreateDatabase();
                    schemaDefinition = context.GetSchemaHandler().CreateDDLScript();
                }
                else
                {
                    schemaDefinition = context.GetSchemaHandler().CreateUpdateDDLScript(new SchemaUpdateProperties());
                }

                // Execution is skipped when the script is null or empty, such as when no schema
                // change is produced.
                if (!string.IsNullOrEmpty(schemaDefinition))
                {
                    context.GetSchemaHandler().ExecuteDDLScript(schemaDefinition);
                }

                MyFirstPersistentClass instance = new MyFirstPersistentClass();
                instance.Name = "Name";
                instance.FriendsCount = 12;

                // Add only registers the object with the context, and the insert is sent by
                // SaveChanges.
                context.Add(instance);

                context.SaveChanges();
            }
        }
    }

    public class MyFluentContext : OpenAccessContext
    {
        private const string DbConnection = @"data source=.\SQLExpress;initial catalog=MyDatabase;integrated security=True";

        /// <summary>
        /// Static, so every context instance shares one metadata source instead of building the
        /// mapping again per context.
        /// </summary>
        private static MyFluentMetadataSource metadata = new MyFluentMetadataSource();

        public MyFluentContext()
            : base(DbConnection, new BackendConfiguration() { Backend = "mssql" }, metadata)
        {
        }

        public System.Linq.IQueryable<MyFirstPersistentClass> MyFirstPersistentClasses
        {
            get
            {
                return base.GetAll<MyFirstPersistentClass>();
            }
        }
    }

    public class MyFluentMetadataSource : FluentMetadataSource
    {
        protected override IList<MappingConfiguration> PrepareMapping()
        {
            List<MappingConfiguration> configurations = new List<MappingConfiguration>();

            MappingConfiguration<MyFirstPersistentClass> config = new MappingConfiguration<MyFirstPersistentClass>();
            // The anonymous type lists the mapped columns, so PrimaryKey is stored in a column
            // named ID while Name and FriendsCount keep their property names.
            config.MapType(x => new { ID = x.PrimaryKey, x.Name, x.FriendsCount }).ToTable("FirstPersistentTypes");
            // Marks PrimaryKey as the identity key, so its value is generated by the database.
            config.HasProperty(x => x.PrimaryKey).IsIdentity();

            configurations.Add(config);

            return configurations;
        }
    }

    public class MyFirstPersistentClass
    {
        public int PrimaryKey
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public int FriendsCount
        {
            get;
            set;
        }
    }
}
