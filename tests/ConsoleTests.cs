/*
 * Tests the console commands at three levels: in-process calls to ApplyTemplates, GenerateCode and
 * ProjectFileReader, ResolveModelFile reached through a subclass, and the built executable run
 * under mono. Each test instance works in its own new temporary folder, deleted by Dispose, so
 * files written by one test do not meet another's. ResolveModelFileBranches switches the current
 * directory into that folder and back in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EntityDeveloper;
using EntityDeveloper.ConsoleApp;
using Xunit;

namespace Tests
{
    // ResolveModelFile reads the current directory: tests that change it share this collection.
    [Collection("Current directory")]
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// Two templates, one disabled; Customer has key Id on column id, Order a nullable decimal
        /// Total, and GetTotal one IN Int32 parameter, which the generated code shows as Decimal?
        /// and Int32? id.
        /// </summary>
        const string ModelXml = @"<EntityDeveloper>
  <Template Name=""EF Core"" PredefinedTemplateName=""EF Core"" Enabled=""true"" />
  <Template Name=""Off"" Enabled=""false"" />
  <Model ContextClass=""ShopContext"" Namespace=""Shop"">
    <Class Name=""Customer"" TableName=""customer""><Property Name=""Id"" ColumnName=""id"" Type=""System.Int32"" IsKey=""true"" /></Class>
    <Class Name=""Order""><Property Name=""Total"" Type=""System.Decimal"" Nullable=""true"" /></Class>
    <Method Name=""GetTotal"" RoutineName=""get_total""><Parameter Name=""id"" Type=""System.Int32"" Direction=""IN"" /></Method>
  </Model>
</EntityDeveloper>";

        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ed-console-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// CommandBase subclass with an empty ExecuteCore; Resolve only forwards to
        /// ResolveModelFile so the tests can call it directly.
        /// </summary>
        class Command : CommandBase
        {
            protected override void ExecuteCore()
            {
            }

            public static string Resolve(string modelFile, bool searchForFile)
            {
                return ResolveModelFile(modelFile, searchForFile);
            }
        }

        [Fact]
        public void InitSettingsWritesSettingsFileWithTemplates()
        {
            var descriptor = EdConfiguration.GetEFCoreDescriptor();
            var model = descriptor.CreateContextModel();
            InitSettingsCommand.ApplyTemplates(model, descriptor, new[] { "EF Core" });
            var file = Path.Combine(dir, "Model.edps");
            // The settings go to Model.edps and are read back by ProjectFileReader, which must
            // report exactly the one applied template.
            Services.GetModelSerializer(model).SaveModelSettings(file);

            var reader = new ProjectFileReader();
            reader.LoadFromFile(file);
            Assert.Equal(new[] { "EF Core" }, reader.TemplateNames);
        }

        [Fact]
        public void GenerateCodeWritesContextAndClassesOfModelFile()
        {
            var file = Path.Combine(dir, "Shop.efml");
            File.WriteAllText(file, ModelXml);
            var loaded = EdConfiguration.GetEFCoreDescriptor().CreateContextModel();
            Services.GetModelSerializer(loaded).Load(file);
            // Saved and loaded again, so the code comes from the format the serializer writes.
            Services.GetModelSerializer(loaded).Save(file);
            var model = EdConfiguration.GetEFCoreDescriptor().CreateContextModel();
            Services.GetModelSerializer(model).Load(file);

            // Exactly one generated file is expected, and its name is combined with dir, the
            // folder of the model file.
            GenerateCodeCommand.GenerateCode(model);

            var generated = Assert.Single(model.Settings.GeneratedFiles);
            var code = File.ReadAllText(Path.Combine(dir, generated.FileName));
            Assert.Contains("public partial class ShopContext : Microsoft.EntityFrameworkCore.DbContext", code);
            Assert.Contains("public partial class Customer", code);
            Assert.Contains("public System.Decimal? Total { get; set; }", code);
            Assert.Contains("public System.Data.Common.DbDataReader GetTotal(System.Data.Common.DbConnection connection, System.Int32? id)", code);
        }

        // Every verb stops at the trial check; the suffix in the message shows the ORM chosen.
        [Theory]
        [InlineData("Init-Settings --Templates \"EF Core\"", "EF Core trial is finished.")]
        [InlineData("Init-Settings --Templates \"Entity Framework Core\"", "Entity Framework trial is finished.")]
        [InlineData("Init-Settings --Templates \"Foo,LINQ to SQL\"", "LINQ to SQL trial is finished.")]
        [InlineData("Init-Settings --Templates NHibernate \"EF Core\"", "EF Core trial is finished.")]
        [InlineData("Init-Settings --Templates MyMappedEntity", "EntityDAC trial is finished.")]
        [InlineData("Init-Settings --Templates Nope", "Cannot detect ORM by specified template(s).\n\nAvailable templates:\n\nEntity Framework Core: \"EF Core\"")]
        [InlineData("Generate-Code --ModelFile examples/Model.efml", "EF Core trial is finished.")]
        public void ProgramStopsWithMessage(string arguments, string message)
        {
            // Four levels up from the test output folder: for a base directory
            // <root>/tests/bin/Debug/net48/ this gives <root>, to which the exe path and
            // examples/Model.efml are relative.
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            var info = new ProcessStartInfo("mono", "EntityDeveloper/bin/Debug/net48/EntityDeveloper.exe " + arguments)
            {
                WorkingDirectory = root,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a child that fills the pipe
                // cannot leave both processes waiting.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Carriage returns are dropped so the "\n\n" in the expected text also matches
                // CRLF output; every case must end with exit code 255.
                Assert.Contains(message, output.Replace("\r", ""));
                Assert.Equal(255, process.ExitCode);
            }
        }

        /// <summary>
        /// The files list names empty files made first. Traced: "a.efml,b.txt" with no name and
        /// search on finds the single model file and ignores b.txt, while a.efml with b.daml fails
        /// as multiple. Without search, no model file gives null and one model file is itself an
        /// error. A given name must exist, and a.EFML is refused although a.efml is accepted.
        /// </summary>
        [Theory]
        [InlineData("a.efml", "a.efml", true, "a.efml")]
        [InlineData("a.efml", "a.EFML", true, "File 'a.EFML' is not supported and cannot be loaded.")]
        [InlineData("", "b.hbml", true, "File 'b.hbml' does not exist.")]
        [InlineData("a.efml,b.txt", null, true, "a.efml")]
        [InlineData("b.txt", null, true, "No model file in current directory.")]
        [InlineData("a.efml,b.daml", null, true, "Multiple model files in current directory.")]
        [InlineData("b.txt", null, false, null)]
        [InlineData("a.efml", null, false, "Model file 'a.efml found in current directory.")]
        [InlineData("a.efml,b.edml", null, false, "Multiple model files in current directory.")]
        public void ResolveModelFileBranches(string files, string modelFile, bool searchForFile, string expected)
        {
            // An empty list, split with RemoveEmptyEntries, creates no file.
            foreach (var name in files.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                File.WriteAllText(Path.Combine(dir, name), "");
            var current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            string actual;
            try
            {
                actual = Command.Resolve(modelFile, searchForFile);
            }
            catch (EDApplicationException ex)
            {
                actual = ex.Message;
            }
            finally
            {
                // Restored in finally, even after an exception, so later tests in the "Current
                // directory" collection start from the original directory.
                Directory.SetCurrentDirectory(current);
            }
            // Messages carry full paths; removing dir and its separator leaves the bare names of
            // the expected values, and a null result stays null.
            Assert.Equal(expected, actual == null ? null : actual.Replace(dir + Path.DirectorySeparatorChar, ""));
        }

        /// <summary>
        /// Names match case-sensitively ("ef core" fails), unknown names are reported together in
        /// their order, and one unknown name stops the whole call: even with EF Core listed, no
        /// template is added.
        /// </summary>
        [Theory]
        [InlineData("EF Core,Foo", "Specified template 'Foo' not found.")]
        [InlineData("ef core", "Specified template 'ef core' not found.")]
        [InlineData("Foo,EF Core,Bar", "Specified templates 'Foo','Bar' not found.")]
        public void ApplyTemplatesRefusesUnknownNames(string names, string message)
        {
            var descriptor = EdConfiguration.GetEFCoreDescriptor();
            var model = descriptor.CreateContextModel();
            var ex = Assert.Throws<EDApplicationException>(() => InitSettingsCommand.ApplyTemplates(model, descriptor, names.Split(',')));
            Assert.Equal(message, ex.Message);
            Assert.Empty(model.Settings.Templates);
        }

        /// <summary>
        /// A null xml writes no file, and the reader then reports no provider and no templates.
        /// PredefinedTemplateName wins over Name, a template with neither is left out, the last
        /// Connection gives the provider, and a root other than EntityDeveloper yields nothing.
        /// </summary>
        [Theory]
        [InlineData(null, null, "")]
        [InlineData("<EntityDeveloper><Connection Provider=\"A\" ConnectionString=\"x=1\" /><Template PredefinedTemplateName=\"EF Core\" Name=\"Mine\" /><Template Name=\"Other\" /><Template /></EntityDeveloper>", "A", "EF Core,Other")]
        [InlineData("<EntityDeveloper><Connection Provider=\"A\" /><Connection Provider=\"B\" /></EntityDeveloper>", "B", "")]
        [InlineData("<Other><Template Name=\"T\" /></Other>", null, "")]
        public void ProjectFileReaderReadsConnectionAndTemplates(string xml, string provider, string templates)
        {
            var file = Path.Combine(dir, "Model.edps");
            if (xml != null)
                File.WriteAllText(file, xml);
            var reader = new ProjectFileReader();
            reader.LoadFromFile(file);
            Assert.Equal(provider, reader.ProviderName);
            Assert.Equal(templates, string.Join(",", reader.TemplateNames));
        }
    }
}
