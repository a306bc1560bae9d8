using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityDeveloper.Core.Metadata;
using EntityDeveloper.Serialization;

namespace EntityDeveloper.ConsoleApp
{
    /// <summary>
    /// Reads a database's tables, views and routines into a new model, saves the model file and
    /// generates its code.
    /// </summary>
    class CreateModelCommand : CommandBase
    {
        /// <summary>
        /// These are always excluded, whatever schemas the options name.
        /// </summary>
        private static readonly string[] SystemSchemas = { "information_schema", "pg_catalog", "pg_toast", "sys", "mysql", "performance_schema" };

        /// <summary>
        /// Case-insensitive, so "VARCHAR" maps like "varchar". Types not listed become
        /// System.Object.
        /// </summary>
        private static readonly Dictionary<string, string> ClrTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "bigint", "System.Int64" },
            { "integer", "System.Int32" }, { "int", "System.Int32" }, { "mediumint", "System.Int32" },
            { "smallint", "System.Int16" }, { "tinyint", "System.Byte" },
            { "boolean", "System.Boolean" }, { "bit", "System.Boolean" },
            { "numeric", "System.Decimal" }, { "decimal", "System.Decimal" }, { "money", "System.Decimal" }, { "smallmoney", "System.Decimal" },
            { "real", "System.Single" },
            { "double precision", "System.Double" }, { "double", "System.Double" }, { "float", "System.Double" },
            { "character varying", "System.String" }, { "varchar", "System.String" }, { "nvarchar", "System.String" }, { "character", "System.String" },
            { "char", "System.String" }, { "nchar", "System.String" }, { "text", "System.String" }, { "ntext", "System.String" },
            { "citext", "System.String" }, { "name", "System.String" }, { "xml", "System.String" }, { "json", "System.String" }, { "jsonb", "System.String" },
            { "date", "System.DateTime" }, { "datetime", "System.DateTime" }, { "datetime2", "System.DateTime" }, { "smalldatetime", "System.DateTime" },
            { "timestamp", "System.DateTime" }, { "timestamp without time zone", "System.DateTime" }, { "timestamp with time zone", "System.DateTime" },
            { "datetimeoffset", "System.DateTimeOffset" }, { "time with time zone", "System.DateTimeOffset" },
            { "time", "System.TimeSpan" }, { "time without time zone", "System.TimeSpan" }, { "interval", "System.TimeSpan" },
            { "uuid", "System.Guid" }, { "uniqueidentifier", "System.Guid" },
            { "bytea", "System.Byte[]" }, { "binary", "System.Byte[]" }, { "varbinary", "System.Byte[]" }, { "image", "System.Byte[]" }, { "rowversion", "System.Byte[]" },
            { "geometry", "NetTopologySuite.Geometries.Geometry" }, { "geography", "NetTopologySuite.Geometries.Geometry" },
            { "hierarchyid", "Microsoft.EntityFrameworkCore.HierarchyId" },
        };

        private CreateModelOptions _options;

        public CreateModelCommand(CreateModelOptions options)
        {
            _options = options;
        }

        protected override void ExecuteCore()
        {
            if (!string.IsNullOrEmpty(_options.SettingsFile) && !File.Exists(_options.SettingsFile))
                throw new EDApplicationException(string.Format("File '{0}' does not exist.", _options.SettingsFile));

            var settings = new ProjectFileReader();
            settings.LoadFromFile(_options.SettingsFile);
            // Templates named in the options take precedence. An empty list counts as none,
            // because GetList returns null for it.
            var templateNames = GetList(_options.Templates) ?? settings.TemplateNames;
            CreateModel(InitSettingsCommand.ParseTemplateList(templateNames), templateNames, settings);
        }

        /// <summary>
        /// The command's work behind the trial check: the options override the settings file's
        /// provider and connection.
        /// </summary>
        internal ContextModel CreateModel(ModelDescriptor modelDescriptor, List<string> templateNames, ProjectFileReader settings)
        {
            var model = modelDescriptor.CreateContextModel();
            // An empty option falls back to the settings file, just like a missing one.
            model.ProviderName = string.IsNullOrEmpty(_options.Provider) ? settings.ProviderName : _options.Provider;
            model.ConnectionString = string.IsNullOrEmpty(_options.Connection) ? settings.ConnectionString : _options.Connection;
            if (string.IsNullOrEmpty(model.ProviderName))
                throw new EDApplicationException("Provider is not specified.");
            if (string.IsNullOrEmpty(model.ConnectionString))
                throw new EDApplicationException("Connection string is not specified.");
            if (!string.IsNullOrEmpty(_options.ContextClass))
                model.ContextClass = _options.ContextClass;

            // Resolved against the current directory at this point.
            model.FileName = Path.GetFullPath(GetModelFileName(_options.ModelFile, _options.Force, modelDescriptor));

            InitSettingsCommand.ApplyTemplates(model, modelDescriptor, templateNames);
            ImportDatabase(model, _options);

            ConsoleOutput.Write("Model saving... ");
            try
            {
                Services.GetModelSerializer(model).Save(model.FileName);
                ConsoleOutput.ConsoleStatus.WriteOk();
                ConsoleOutput.WriteLine(string.Format("  The model file '{0}' successfully created.", model.FileName));
            }
            catch
            {
                ConsoleOutput.ConsoleStatus.WriteErrorStatus();
                // Rethrown after the status is printed, so code generation does not run for an
                // unsaved model.
                throw;
            }

            // Generation runs after the save, so a failure here leaves the model file written.
            GenerateCodeCommand.GenerateCode(model);
            return model;
        }

        /// <summary>
        /// A given name gets the descriptor's extension if it has none of them, and must not exist
        /// unless force is set. Without one, no model may be in the current directory and the
        /// first free name among Model.ext, Model1.ext… is used.
        /// </summary>
        private static string GetModelFileName(string fileName, bool force, ModelDescriptor modelDescriptor)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                // Any other extension is replaced. For example, "Shop.txt" becomes "Shop" plus
                // FileExtensions[0].
                if (!modelDescriptor.FileExtensions.Any(x => fileName.EndsWith(x)))
                    fileName = Path.ChangeExtension(fileName, modelDescriptor.FileExtensions[0]);

                if (File.Exists(fileName))
                {
                    if (!force)
                        throw new EDApplicationException(string.Format("The file '{0}' already exists. Use --Force to overwrite it.", fileName));
                    ConsoleOutput.WriteLine(string.Format("The file '{0}' already exists. The file will be overwritten.", fileName));
                }
                return fileName;
            }

            ResolveModelFile(null, false);
            fileName = "Model" + modelDescriptor.FileExtensions[0];
            // For example, if Model.ext and Model1.ext exist, Model2.ext is chosen.
            for (int i = 1; File.Exists(fileName); i++)
                fileName = string.Format("Model{0}{1}", i.ToString(CultureInfo.InvariantCulture), modelDescriptor.FileExtensions[0]);
            return fileName;
        }

        /// <summary>
        /// Reads model.ProviderName's database at model.ConnectionString into model.Classes and
        /// model.Methods, replacing what they held, as the options filter it (null options: everything,
        /// nothing executed).
        /// </summary>
        public static void ImportDatabase(ContextModel model, CreateModelOptions options)
        {
            // Default options leave every list null, so nothing is filtered and nothing is
            // executed.
            options = options ?? new CreateModelOptions();
            DbProviderFactory factory;
            try
            {
                // Only these two exception types mean an unknown provider name; any other
                // exception propagates unchanged.
                factory = DbProviderFactories.GetFactory(model.ProviderName);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is System.Configuration.ConfigurationException)
            {
                throw new EDApplicationException(string.Format("Provider '{0}' is not found.", model.ProviderName));
            }

            ConsoleOutput.Write("Connecting to database... ");
            using (var connection = factory.CreateConnection())
            {
                try
                {
                    connection.ConnectionString = model.ConnectionString;
                    connection.Open();
                    ConsoleOutput.ConsoleStatus.WriteOk();
                }
                catch (Exception ex)
                {
                    ConsoleOutput.ConsoleStatus.WriteErrorStatus();
                    // Only the message is kept; the original exception is not attached.
                    throw new EDApplicationException(string.Format("Cannot connect to database: {0}", ex.Message));
                }

                ConsoleOutput.Write("Reading database objects... ");
                if (options.Verbose)
                    ConsoleOutput.WriteBlankLine();
                // Cleared before reading, so after a failure the collections hold whatever was
                // read up to the error.
                model.Classes.Clear();
                model.Methods.Clear();
                try
                {
                    var schemas = GetList(options.Schemas);
                    ImportTables(model, connection, schemas, GetList(options.Tables), GetList(options.Views), options.Verbose);
                    ImportRoutines(model, factory, connection, schemas, GetList(options.Procedures), GetList(options.Functions), GetList(options.Execute), options.Verbose);
                    ConsoleOutput.ConsoleStatus.WriteOk();
                }
                catch
                {
                    ConsoleOutput.ConsoleStatus.WriteErrorStatus();
                    throw;
                }
                ConsoleOutput.WriteLine(string.Format("  {0} class{1} and {2} method{3} imported.", model.Classes.Count, ConsoleOutput.PluralSuffix(model.Classes.Count != 1, "es"),
                    model.Methods.Count, ConsoleOutput.PluralSuffix(model.Methods.Count != 1)));
            }
        }

        private static void ImportTables(ContextModel model, DbConnection connection, List<string> schemas, List<string> tables, List<string> views, bool verbose)
        {
            var command = connection.CreateCommand();
            // Parameters are numbered by count as the string is built left to right. With no table
            // or view filter, BASE TABLE is @p0, VIEW is @p1, and the six system schemas are @p2
            // to @p7.
            command.CommandText = "SELECT table_schema, table_name, table_type FROM information_schema.tables WHERE ((table_type = " + AddParameter(command, "BASE TABLE")
                + Filter(command, "table_name", tables) + ") OR (table_type = " + AddParameter(command, "VIEW") + Filter(command, "table_name", views) + "))"
                + SchemaFilter(command, "table_schema", schemas) + " ORDER BY table_schema, table_name";
            // The keys are "schema.table". Add throws on a duplicate key.
            var classes = new Dictionary<string, ModelClass>();
            // Class names are unique across all schemas. Two "orders" tables in different schemas
            // give "orders" and "orders1", before any change by GetValidIdentifier.
            var classNames = new HashSet<string>();
            foreach (var row in ReadRows(command))
            {
                var modelClass = new ModelClass
                {
                    Schema = (string)row["table_schema"],
                    TableName = (string)row["table_name"],
                    IsView = (string)row["table_type"] == "VIEW"
                };
                modelClass.Name = UniqueName(NamesValidator.GetValidIdentifier(modelClass.TableName), classNames);
                classes.Add(modelClass.Schema + "." + modelClass.TableName, modelClass);
                model.Classes.Add(modelClass);
                if (verbose)
                    ConsoleOutput.WriteLine(string.Format("  {0} {1}.{2}", modelClass.IsView ? "View" : "Table", modelClass.Schema, modelClass.TableName));
            }
            // With no tables, the column and key queries are skipped.
            if (classes.Count == 0)
                return;

            command = connection.CreateCommand();
            command.CommandText = "SELECT * FROM information_schema.columns WHERE 1 = 1" + SchemaFilter(command, "table_schema", schemas)
                + " ORDER BY table_schema, table_name, ordinal_position";
            var propertyNames = new Dictionary<ModelClass, HashSet<string>>();
            foreach (var row in ReadRows(command))
            {
                ModelClass modelClass;
                // Columns come from every non-system schema in the filter, so rows for tables that
                // were not imported are skipped here.
                if (!classes.TryGetValue(row["table_schema"] + "." + row["table_name"], out modelClass))
                    continue;
                HashSet<string> names;
                if (!propertyNames.TryGetValue(modelClass, out names))
                    propertyNames.Add(modelClass, names = new HashSet<string> { modelClass.Name });
                var dbType = GetDbType(row);
                modelClass.Properties.Add(new ModelProperty
                {
                    ColumnName = (string)row["column_name"],
                    Name = UniqueName(NamesValidator.GetValidIdentifier((string)row["column_name"]), names),
                    DbType = dbType,
                    Type = GetClrType(dbType),
                    Nullable = string.Equals(row["is_nullable"] as string, "YES", StringComparison.OrdinalIgnoreCase)
                });
            }

            command = connection.CreateCommand();
            command.CommandText = "SELECT k.table_schema, k.table_name, k.column_name FROM information_schema.table_constraints c JOIN information_schema.key_column_usage k"
                + " ON k.constraint_schema = c.constraint_schema AND k.constraint_name = c.constraint_name AND k.table_schema = c.table_schema AND k.table_name = c.table_name"
                + " WHERE c.constraint_type = " + AddParameter(command, "PRIMARY KEY") + SchemaFilter(command, "k.table_schema", schemas);
            foreach (var row in ReadRows(command))
            {
                ModelClass modelClass;
                // Each column of a composite key is marked. Keys of tables that were not imported
                // are skipped.
                if (classes.TryGetValue(row["table_schema"] + "." + row["table_name"], out modelClass))
                    foreach (var property in modelClass.Properties.Where(p => p.ColumnName == (string)row["column_name"]))
                        property.IsKey = true;
            }
        }

        private static void ImportRoutines(ContextModel model, DbProviderFactory factory, DbConnection connection, List<string> schemas, List<string> procedures, List<string> functions,
            List<string> execute, bool verbose)
        {
            var command = connection.CreateCommand();
            command.CommandText = "SELECT specific_schema, specific_name, routine_schema, routine_name, routine_type FROM information_schema.routines WHERE ((routine_type = "
                + AddParameter(command, "PROCEDURE") + Filter(command, "routine_name", procedures) + ") OR (routine_type = " + AddParameter(command, "FUNCTION")
                + Filter(command, "routine_name", functions) + "))" + SchemaFilter(command, "routine_schema", schemas) + " ORDER BY routine_schema, routine_name";
            var methods = new Dictionary<string, ModelMethod>();
            var methodNames = new HashSet<string>();
            foreach (var row in ReadRows(command))
            {
                var method = new ModelMethod
                {
                    Schema = (string)row["routine_schema"],
                    RoutineName = (string)row["routine_name"],
                    IsProcedure = (string)row["routine_type"] == "PROCEDURE"
                };
                method.Name = UniqueName(NamesValidator.GetValidIdentifier(method.RoutineName), methodNames);
                // The key is specific_schema.specific_name, which stays distinct between overloads
                // that share a routine_name. Their method names get numeric suffixes.
                methods.Add(row["specific_schema"] + "." + row["specific_name"], method);
                model.Methods.Add(method);
                if (verbose)
                    ConsoleOutput.WriteLine(string.Format("  {0} {1}.{2}", method.IsProcedure ? "Procedure" : "Function", method.Schema, method.RoutineName));
            }
            if (methods.Count == 0)
                return;

            command = connection.CreateCommand();
            command.CommandText = "SELECT * FROM information_schema.parameters WHERE 1 = 1" + SchemaFilter(command, "specific_schema", schemas)
                + " ORDER BY specific_schema, specific_name, ordinal_position";
            foreach (var row in ReadRows(command))
            {
                ModelMethod method;
                if (!methods.TryGetValue(row["specific_schema"] + "." + row["specific_name"], out method))
                    continue;
                var name = row["parameter_name"] as string;
                var dbType = GetDbType(row);
                method.Parameters.Add(new ModelParameter
                {
                    Name = NamesValidator.GetValidIdentifier(string.IsNullOrEmpty(name) ? "p" + (method.Parameters.Count + 1) : name.TrimStart('@')),
                    DbType = dbType,
                    Type = GetClrType(dbType),
                    Direction = row["parameter_mode"] as string
                });
            }

            // Only methods whose RoutineName exactly matches an entry are executed; the match is
            // case-sensitive.
            if (execute == null)
                return;
            var builder = factory.CreateCommandBuilder();
            foreach (var method in methods.Values.Where(m => execute.Contains(m.RoutineName)))
            {
                if (verbose)
                    ConsoleOutput.WriteLine(string.Format("  Executing {0}.{1}", method.Schema, method.RoutineName));
                command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                // Without a command builder, the names are joined unquoted.
                command.CommandText = builder == null ? method.Schema + "." + method.RoutineName
                    : builder.QuoteIdentifier(method.Schema) + "." + builder.QuoteIdentifier(method.RoutineName);
                // OUT parameters get no value. Every other parameter, including one with a null
                // Direction, is passed as an unnamed DBNull, in order.
                foreach (var parameter in method.Parameters.Where(p => p.Direction != "OUT"))
                {
                    var dbParameter = command.CreateParameter();
                    dbParameter.Value = DBNull.Value;
                    command.Parameters.Add(dbParameter);
                }
                using (command)
                using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                        method.ResultColumns.Add(new ModelProperty
                        {
                            Name = NamesValidator.GetValidIdentifier(reader.GetName(i)),
                            ColumnName = reader.GetName(i),
                            DbType = reader.GetDataTypeName(i),
                            Type = reader.GetFieldType(i).FullName,
                            Nullable = true
                        });
                }
            }
        }

        private static List<string> GetList(IEnumerable<string> values)
        {
            // Null or empty input gives null, which Filter treats as no filter.
            return values == null || !values.Any() ? null : ParseTemplateList(values).ToList();
        }

        private static string AddParameter(DbCommand command, string value)
        {
            var parameter = command.CreateParameter();
            // For example, the third parameter is named "p2" and referred to as "@p2".
            parameter.ParameterName = "p" + command.Parameters.Count.ToString(CultureInfo.InvariantCulture);
            parameter.Value = value;
            command.Parameters.Add(parameter);
            return "@" + parameter.ParameterName;
        }

        private static string Filter(DbCommand command, string column, List<string> values, bool exclude = false)
        {
            if (values == null)
                return string.Empty;
            return string.Format(" AND {0} {1}IN ({2})", column, exclude ? "NOT " : string.Empty, string.Join(", ", values.Select(v => AddParameter(command, v)).ToArray()));
        }

        private static string SchemaFilter(DbCommand command, string column, List<string> schemas)
        {
            // System schemas are excluded first. The optional include list is then added with AND.
            return Filter(command, column, SystemSchemas.ToList(), true) + Filter(command, column, schemas);
        }

        private static List<Dictionary<string, object>> ReadRows(DbCommand command)
        {
            var rows = new List<Dictionary<string, object>>();
            using (command)
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// data_type, or udt_name where data_type only says USER-DEFINED or ARRAY (PostgreSQL).
        /// </summary>
        private static string GetDbType(Dictionary<string, object> row)
        {
            var dataType = row["data_type"] as string;
            object udtName;
            // udt_name may be absent from the row, so it is looked up with TryGetValue.
            if ((dataType == "USER-DEFINED" || dataType == "ARRAY") && row.TryGetValue("udt_name", out udtName) && udtName != null)
                return (string)udtName;
            return dataType;
        }

        private static string GetClrType(string dbType)
        {
            string type;
            // A null or unmapped type gives System.Object.
            return dbType != null && ClrTypes.TryGetValue(dbType, out type) ? type : "System.Object";
        }

        private static string UniqueName(string name, HashSet<string> used)
        {
            var result = name;
            // For example, with "Order" and "Order1" already used, "Order" gives "Order2". The
            // chosen name is added to the set.
            for (int i = 1; !used.Add(result); i++)
                result = name + i.ToString(CultureInfo.InvariantCulture);
            return result;
        }
    }
}
