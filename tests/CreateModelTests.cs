/*
 * Imports a real PostgreSQL schema and checks the result: the CreateModelDatabase fixture rebuilds
 * schema cmtest and imports it once for the whole class, while the tests run further imports with
 * their own options. They cover the import filters, the mapping of column types, the names given
 * to model files, saving and loading through the serializer, code generation and the errors for a
 * wrong provider or connection. ModelFileNameRules changes the current directory, so the class
 * joins the collection ConsoleTests uses.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using EntityDeveloper;
using EntityDeveloper.ConsoleApp;
using EntityDeveloper.EntityFrameworkCore;
using Xunit;

namespace Tests
{
    // The schema cmtest of the test database, made anew for each run, and one import of it.
    public class CreateModelDatabase
    {
        /// <summary>
        /// ED_TEST_PG, when set, replaces the default connection to a local server.
        /// </summary>
        public static readonly string Connection = Environment.GetEnvironmentVariable("ED_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Database=edtest;Username=edtest;Password=edtest";

        /// <summary>
        /// Filled by the constructor and afterwards only read, by ColumnTypesMapToClrTypes.
        /// </summary>
        internal readonly ContextModel Model = EdConfiguration.GetEFCoreDescriptor().CreateContextModel();

        public CreateModelDatabase()
        {
            // The factory is looked up by the invariant name "Npgsql", which has to be registered
            // with DbProviderFactories.
            using (var connection = DbProviderFactories.GetFactory("Npgsql").CreateConnection())
            {
                connection.ConnectionString = Connection;
                connection.Open();
                var command = connection.CreateCommand();
                // cmtest.geometry has PostGIS's type name, which is all HasSpatials looks at.
                command.CommandText = @"DROP SCHEMA IF EXISTS cmtest CASCADE; CREATE SCHEMA cmtest;
CREATE TYPE cmtest.geometry AS (x float8, y float8);
CREATE TABLE cmtest.customers (id serial PRIMARY KEY, name varchar(50) NOT NULL, born date, photo bytea, ""2nd email"" text, location cmtest.geometry, addr inet);
CREATE TABLE cmtest.order_lines (order_id int, line_no smallint, amount numeric(10,2) NOT NULL, created timestamp, uid uuid, ok boolean, PRIMARY KEY (order_id, line_no));
CREATE VIEW cmtest.customer_names AS SELECT id, name FROM cmtest.customers;
CREATE FUNCTION cmtest.order_total(p_order int) RETURNS numeric AS 'SELECT sum(amount) FROM cmtest.order_lines WHERE order_id = p_order' LANGUAGE sql;
CREATE FUNCTION cmtest.customer_list(p_min int) RETURNS TABLE(cid int, cname varchar) AS 'SELECT id, name FROM cmtest.customers WHERE id >= p_min' LANGUAGE sql;
CREATE PROCEDURE cmtest.archive_lines(p_before timestamp) AS 'DELETE FROM cmtest.order_lines WHERE created < p_before' LANGUAGE sql;";
                // DROP ... CASCADE first removes whatever an earlier run left, so each run starts
                // from the same objects: two tables, order_lines with a two-column key, a view,
                // two functions and a procedure.
                command.ExecuteNonQuery();
            }
            Model.ProviderName = "Npgsql";
            Model.ConnectionString = Connection;
            // Only cmtest is imported, so objects of other schemas do not enter the shared model.
            CreateModelCommand.ImportDatabase(Model, new CreateModelOptions { Schemas = new[] { "cmtest" } });
        }
    }

    [Collection("Current directory")]
    public class CreateModelTests : IClassFixture<CreateModelDatabase>, IDisposable
    {
        readonly CreateModelDatabase database;
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ed-createmodel-" + Guid.NewGuid().ToString("N"))).FullName;

        public CreateModelTests(CreateModelDatabase database)
        {
            this.database = database;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Flattens a model to one string, classes then methods after ';': a class is
        /// "Name=Schema.Table[ view](properties)" with Name:Column:Type:DbType:Nullable:IsKey per
        /// property, a method "Name=Schema.Routine[ procedure](parameters)-&gt;result columns". Two
        /// models with equal strings count as equal in these tests.
        /// </summary>
        static string Describe(ContextModel model)
        {
            Func<IEnumerable<object>, string> list = items => string.Join(",", items);
            return list(model.Classes.Select(c => string.Format("{0}={1}.{2}{3}({4})", c.Name, c.Schema, c.TableName, c.IsView ? " view" : "",
                    list(c.Properties.Select(p => string.Join(":", p.Name, p.ColumnName, p.Type, p.DbType, p.Nullable, p.IsKey))))))
                + ";" + list(model.Methods.Select(m => string.Format("{0}={1}.{2}{3}({4})->{5}", m.Name, m.Schema, m.RoutineName, m.IsProcedure ? " procedure" : "",
                    list(m.Parameters.Select(p => string.Join(":", p.Name, p.Type, p.DbType, p.Direction))), list(m.ResultColumns.Select(p => p.Name + ":" + p.Type)))));
        }

        CreateModelOptions Options(string modelFile)
        {
            return new CreateModelOptions { Provider = "Npgsql", Connection = CreateModelDatabase.Connection, ModelFile = modelFile, Schemas = new[] { "cmtest" } };
        }

        [Fact]
        public void CreateModelImportsSavesAndGeneratesCode()
        {
            var options = Options(Path.Combine(dir, "Shop.efml"));
            options.ContextClass = "ShopContext";
            // Of the three routines, only customer_list, named here, comes out with result columns
            // (cid, cname); order_total has none.
            options.Execute = new[] { "customer_list" };
            var model = new CreateModelCommand(options).CreateModel(EdConfiguration.GetEFCoreDescriptor(), new List<string> { "EF Core" }, new ProjectFileReader());

            // Classes come out in name order, so index 2 is order_lines, whose key properties keep
            // the PRIMARY KEY order order_id, line_no.
            Assert.Equal("customer_names,customers,order_lines", string.Join(",", model.Classes.Select(c => c.Name)));
            Assert.Equal(new[] { "order_id", "line_no" }, model.Classes[2].Properties.Where(p => p.IsKey).Select(p => p.Name));
            // The columns of the table-returning function also appear as its OUT parameters after
            // the IN one; the procedure has no result columns.
            Assert.EndsWith(";archive_lines=cmtest.archive_lines procedure(p_before:System.DateTime:timestamp without time zone:IN)->,"
                + "customer_list=cmtest.customer_list(p_min:System.Int32:integer:IN,cid:System.Int32:integer:OUT,cname:System.String:character varying:OUT)->cid:System.Int32,cname:System.String,"
                + "order_total=cmtest.order_total(p_order:System.Int32:integer:IN)->", Describe(model));
            Assert.True(((EntityContextModel)model).HasSpatials);

            var loaded = EdConfiguration.GetEFCoreDescriptor().CreateContextModel();
            // CreateModel saved the model to ModelFile; loading it back must give the same
            // Describe string and keep the context class and connection.
            Services.GetModelSerializer(loaded).Load(options.ModelFile);
            Assert.Equal(Describe(model), Describe(loaded));
            Assert.Equal("ShopContext", loaded.ContextClass);
            Assert.Equal(CreateModelDatabase.Connection, loaded.ConnectionString);

            // One generated file holds the context and all three classes.
            var code = File.ReadAllText(Path.Combine(dir, model.Settings.GeneratedFiles.Single().FileName));
            foreach (var name in new[] { "ShopContext", "customer_names", "customers", "order_lines" })
                Assert.Contains("public partial class " + name, code);
        }

        /// <summary>
        /// Each filter value is one name, and a null filter, an empty array, keeps everything of
        /// its kind: with Tables order_lines the view customer_names and all three routines stay.
        /// "none" matches nothing and empties its kind, and schemas public and none yield no
        /// classes and no methods.
        /// </summary>
        [Theory]
        [InlineData("cmtest", null, null, null, null, "customer_names,customers,order_lines;archive_lines,customer_list,order_total")]
        [InlineData("cmtest", "order_lines", null, null, null, "customer_names,order_lines;archive_lines,customer_list,order_total")]
        [InlineData("cmtest", "customers,order_lines", "none", "none", "none", "customers,order_lines;")]
        [InlineData("cmtest", "none", "customer_names", "archive_lines", "order_total", "customer_names;archive_lines,order_total")]
        [InlineData("public,none", null, null, null, null, ";")]
        public void FiltersKeepOnlyWhatTheyName(string schemas, string tables, string views, string procedures, string functions, string expected)
        {
            // Null becomes an empty array rather than null, anything else a one-name array.
            Func<string, string[]> values = s => s == null ? new string[0] : new[] { s };
            var model = EdConfiguration.GetEFCoreDescriptor().CreateContextModel();
            model.ProviderName = "Npgsql";
            model.ConnectionString = CreateModelDatabase.Connection;
            CreateModelCommand.ImportDatabase(model, new CreateModelOptions
            {
                Schemas = values(schemas), Tables = values(tables), Views = values(views), Procedures = values(procedures), Functions = values(functions)
            });
            Assert.Equal(expected, string.Join(",", model.Classes.Select(c => c.Name)) + ";" + string.Join(",", model.Methods.Select(m => m.Name)));
        }

        /// <summary>
        /// Traced names: the column "2nd email" becomes property _2nd_email, inet has no closer
        /// type than System.Object, geometry maps to NetTopologySuite's Geometry, and the view's id
        /// comes out nullable and not a key.
        /// </summary>
        [Theory]
        [InlineData("customers", "id", "id:System.Int32:integer:False:True")]
        [InlineData("customers", "name", "name:System.String:character varying:False:False")]
        [InlineData("customers", "born", "born:System.DateTime:date:True:False")]
        [InlineData("customers", "photo", "photo:System.Byte[]:bytea:True:False")]
        [InlineData("customers", "2nd email", "_2nd_email:System.String:text:True:False")]
        [InlineData("customers", "location", "location:NetTopologySuite.Geometries.Geometry:geometry:True:False")]
        [InlineData("customers", "addr", "addr:System.Object:inet:True:False")]
        [InlineData("order_lines", "line_no", "line_no:System.Int16:smallint:False:True")]
        [InlineData("order_lines", "amount", "amount:System.Decimal:numeric:False:False")]
        [InlineData("order_lines", "created", "created:System.DateTime:timestamp without time zone:True:False")]
        [InlineData("order_lines", "uid", "uid:System.Guid:uuid:True:False")]
        [InlineData("order_lines", "ok", "ok:System.Boolean:boolean:True:False")]
        [InlineData("customer_names", "id", "id:System.Int32:integer:True:False")]
        public void ColumnTypesMapToClrTypes(string table, string column, string expected)
        {
            // Looked up in the fixture's import by table and column, not by property name, since a
            // property name can differ from its column.
            var property = database.Model.Classes.Single(c => c.TableName == table).Properties.Single(p => p.ColumnName == column);
            Assert.Equal(expected, string.Join(":", property.Name, property.Type, property.DbType, property.Nullable, property.IsKey));
        }

        // An empty folder gives Model.efml; a given name gets the extension; an existing file needs
        // --Force; no model may be in the folder when no name is given.
        [Theory]
        [InlineData(null, null, false, "Model.efml")]
        [InlineData(null, "Shop", false, "Shop.efml")]
        [InlineData("Shop.efml", "Shop.efml", false, "The file 'Shop.efml' already exists. Use --Force to overwrite it.")]
        [InlineData("Shop.efml", "Shop.efml", true, "Shop.efml")]
        [InlineData("Shop.hbml", null, false, "Model file 'Shop.hbml found in current directory.")]
        public void ModelFileNameRules(string existing, string modelFile, bool force, string expected)
        {
            if (existing != null)
                File.WriteAllText(Path.Combine(dir, existing), "");
            var options = Options(modelFile);
            options.Force = force;
            // Tables limits the import to customers, whose mapping the written file must contain.
            options.Tables = new[] { "customers" };
            var current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            string actual;
            try
            {
                // The bare file name is kept and read through the current directory, which is dir
                // here.
                actual = Path.GetFileName(new CreateModelCommand(options).CreateModel(EdConfiguration.GetEFCoreDescriptor(), new List<string> { "EF Core" }, new ProjectFileReader()).FileName);
                Assert.Contains("TableName=\"customers\"", File.ReadAllText(actual));
            }
            catch (EDApplicationException ex)
            {
                // The path of dir is cut from the message so it matches the bare names expected.
                actual = ex.Message.Replace(dir + Path.DirectorySeparatorChar, "");
            }
            finally
            {
                // Restored in finally so the rest of the collection sees the original directory.
                Directory.SetCurrentDirectory(current);
            }
            Assert.Equal(expected, actual);
        }

        [Theory]
        [InlineData("Nope", "", "Provider 'Nope' is not found.")]
        [InlineData("Npgsql", ";Password=wrong", "Cannot connect to database: 28P01: password authentication failed")]
        [InlineData("Npgsql", ";Hostx=1", "Cannot connect to database: Keyword not supported: hostx")]
        public void WrongProviderOrConnectionEndsInMessage(string provider, string connectionSuffix, string message)
        {
            var model = EdConfiguration.GetEFCoreDescriptor().CreateContextModel();
            model.ProviderName = provider;
            model.ConnectionString = CreateModelDatabase.Connection + connectionSuffix;
            // ImportDatabase is given null options and must still fail with the provider or
            // connection message; StartsWith leaves room for the driver text after it.
            var ex = Assert.Throws<EDApplicationException>(() => CreateModelCommand.ImportDatabase(model, null));
            Assert.StartsWith(message, ex.Message);
        }
    }
}
