using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.EntityDeveloper.Vs;
using EntityDeveloper;
using EntityDeveloper.ConsoleApp;
using EntityDeveloper.Core.Metadata;
using EntityDeveloper.EntityFrameworkCore;
using EnvDTE;
using Microsoft.VisualStudio.TemplateWizard;
using VsHost;
using Xunit;

namespace Tests
{
    // The add-item wizards started as Visual Studio (the stand-in) starts them; the model wizard
    // is driven through its Next/Finish methods instead of clicks (run under xvfb-run).
    public class VsTests : IDisposable
    {
        const string NuGetRoot = @"Software\Microsoft\VisualStudio\17.0_VsTests";
        const string NoNuGetRoot = @"Software\Microsoft\VisualStudio\17.0_VsTestsNoNuGet";
        readonly string directory = Path.Combine(Path.GetTempPath(), "VsTests" + Guid.NewGuid().ToString("N"));

        class EFCoreWizard : EFCoreAddItemWizard
        {
            public Func<EntityModelWizard, DialogResult> Drive;
            protected override DialogResult ShowWizard(EntityModelWizard wizard) { return Drive(wizard); }
        }

        class DataAccessWizard : DataAccessAddItemWizard
        {
            public Func<EntityModelWizard, DialogResult> Drive;
            protected override DialogResult ShowWizard(EntityModelWizard wizard) { return Drive(wizard); }
        }

        public VsTests()
        {
            new VsDte("17.0", NuGetRoot).RegisterNuGet();
            // The product's configuration, with the Devart PostgreSQL package's version and source.
            File.WriteAllText(typeof(ProductInfo).Assembly.Location + ".config", @"<configuration>
  <configSections><sectionGroup name=""entityDeveloper"">
    <section name=""EFCore"" type=""EntityDeveloper.EntityFrameworkCore.Configuration.EntityConfigurationSection, EntityDeveloper"" />
  </sectionGroup></configSections>
  <entityDeveloper><EFCore pgSqlNugetVersion=""7.20.0"" pgSqlNugetSource=""/feed"" /></entityDeveloper>
</configuration>");
        }

        public void Dispose()
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        VsProject AddProject(VsDte dte, string moniker, string kind = VsProject.CSharpProjectKind)
        {
            var project = new VsProject(dte, "App", directory, "My-App", moniker, kind);
            dte.Projects.Add(project);
            return project;
        }

        static DialogResult Finish(EntityModelWizard wizard, string provider, string connection = "", Action<ContextModel> edit = null)
        {
            wizard.Show();
            wizard.Controls.Find("provider", true)[0].Text = provider;
            wizard.Controls.Find("connection", true)[0].Text = connection;
            edit?.Invoke(wizard.Model);
            Assert.True(wizard.Finish());
            wizard.Hide();
            return wizard.DialogResult;
        }

        static void Run(IWizard wizard, VsDte dte)
        {
            wizard.RunStarted(dte.Proxy, new Dictionary<string, string> { { "$rootname$", "Model1" } }, WizardRunKind.AsNewItem, new object[0]);
        }

        [Theory]
        // A Devart provider on an old VS (.NET Core) project: its EFCore package as configured; for
        // EF Core 2.2 Relational 2.2.6 and the provider package itself.
        [InlineData(".NETCoreApp,Version=v2.1", "Devart.Data.PostgreSql", "", true, false,
            "Devart.Data.PostgreSql.EFCore -Version 7.20.0 -Source '/feed'|Microsoft.EntityFrameworkCore.Proxies -Version 3.1.10")]
        [InlineData(".NETCoreApp,Version=v2.0", "Devart.Data.PostgreSql", "", true, false,
            "Microsoft.EntityFrameworkCore.Relational -Version 2.2.6 -Source '/feed'|Microsoft.EntityFrameworkCore.Proxies -Version 2.2.6|Devart.Data.PostgreSql -Version 7.20.0")]
        // Npgsql on EF Core 1.0 (no proxies), 2.2 and 3.0 (.NET Framework 4.7.2).
        [InlineData(".NETCoreApp,Version=v1.0", "Npgsql", "", true, false, "NpgSql.EntityFrameworkCore.PostgreSQL -Version 1.1.1")]
        [InlineData(".NETCoreApp,Version=v2.0", "Npgsql", "", true, false,
            "NpgSql.EntityFrameworkCore.PostgreSQL -Version 2.2.4|Microsoft.EntityFrameworkCore.Proxies -Version 2.2.4")]
        [InlineData(".NETFramework,Version=v4.7.2", "Npgsql", "", false, false, "NpgSql.EntityFrameworkCore.PostgreSQL -Version 3.1.4")]
        // .NET Framework 4.5 would get EF Core 1.x, which is not released for it: nothing installed.
        [InlineData(".NETFramework,Version=v4.5", "Npgsql", "", false, false, "")]
        // SqlClient with spatials and hierarchyid: NetTopologySuite from 2.2, HierarchyId from 3.0.
        [InlineData(".NETCoreApp,Version=v2.1", "System.Data.SqlClient", "geometry,hierarchyid", true, true,
            "Microsoft.EntityFrameworkCore.SqlServer.NetTopologySuite -Version 3.1.10|Microsoft.EntityFrameworkCore.Proxies -Version 3.1.10|System.Configuration.ConfigurationManager|EntityFrameworkCore.SqlServer.HierarchyId -Version 1.1.1")]
        [InlineData(".NETCoreApp,Version=v2.0", "System.Data.SqlClient", "geography,hierarchyid", false, false,
            "Microsoft.EntityFrameworkCore.SqlServer.NetTopologySuite -Version 2.2.6")]
        public void EFCoreWizardInstallsPackages(string moniker, string provider, string dbTypes, bool lazy, bool appConfig, string expected)
        {
            var dte = new VsDte("17.0", NuGetRoot);
            var project = AddProject(dte, moniker);
            Run(new EFCoreWizard { Drive = w => Finish(w, provider, "", model => {
                var modelClass = new ModelClass { Name = "Shape" };
                modelClass.Properties.AddRange(dbTypes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => new ModelProperty { Name = t, DbType = t }));
                model.Classes.Add(modelClass);
                var settings = ((EntityContextModel)model).Settings;
                settings.UseLazyLoadingProxies = lazy;
                settings.ConnectionStringInAppConfig |= appConfig;
            }) }, dte);

            Assert.Equal(expected, string.Join("|", dte.Commands.Select(c => c.Replace("Install-Package ", "").Replace(" -ProjectName 'App'", ""))));
            Assert.Equal("Model1.efml", project.Items.Items.Single().Name);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void NothingInstalledWithoutNuGetOrActiveProject(bool nuGet, bool activeProject)
        {
            var dte = new VsDte("17.0", nuGet ? NuGetRoot : NoNuGetRoot);
            var project = AddProject(dte, ".NETFramework,Version=v4.7.2");
            if (!activeProject)
                dte.Projects.Clear();
            Run(new EFCoreWizard { Drive = w => Finish(w, "Npgsql") }, dte);

            Assert.Empty(dte.Commands);
            Assert.Equal(activeProject, project.Items.Items.Any());
        }

        [Fact]
        public void DataAccessWizardImportsInstallsItsPackageAndSavesTheModel()
        {
            var connection = Environment.GetEnvironmentVariable("ED_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Database=edtest;Username=edtest;Password=edtest";
            using (var db = DbProviderFactories.GetFactory("Npgsql").CreateConnection())
            {
                db.ConnectionString = connection;
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = "DROP SCHEMA IF EXISTS vstest CASCADE; CREATE SCHEMA vstest; CREATE TABLE vstest.vs_orders (id int PRIMARY KEY, total numeric)";
                command.ExecuteNonQuery();
            }
            var dte = new VsDte("17.0", NuGetRoot);
            var project = AddProject(dte, ".NETFramework,Version=v4.7.2");
            Run(new DataAccessWizard { Drive = w => Finish(w, "Npgsql", connection) }, dte);

            Assert.Equal(new[] { "Install-Package Telerik.DataAccess.Fluent -ProjectName 'App'" }, dte.Commands);
            var model = EdConfiguration.GetDataAccessDescriptor().CreateContextModel();
            Services.GetModelSerializer(model).Load(project.Items.Items.Single(i => i.Name == "Model1.daml").FullPath);
            Assert.Equal("My_App", model.DefaultNamespace);
            Assert.Contains(model.Classes, c => c.TableName == "vs_orders" && c.Properties.Count == 2);
            // The wizard's model carries its ORM's predefined template, so its code can be generated.
            GenerateCodeCommand.GenerateCode(model);
            Assert.Equal("Model1.TelerikDataAccess.cs", Assert.Single(model.Settings.GeneratedFiles).FileName);
        }

        [Theory]
        [InlineData(".NETFramework,Version=v4.0", null, "Net40", "EntityFrameworkCore30", true)]
        [InlineData(".NETFramework,Version=v4.5.1", null, "Net451", "EntityFrameworkCore30", true)]
        [InlineData(".NETFramework,Version=v4.7.2", null, "Net452", "EntityFrameworkCore30", true)]
        [InlineData(".NETCoreApp,Version=v1.1", null, "NetCoreApp10", "EntityFrameworkCore10", false)]
        [InlineData(".NETCoreApp,Version=v2.0", null, "NetCoreApp20", "EntityFrameworkCore22", false)]
        [InlineData(".NETCoreApp,Version=v2.1", null, "NetCoreApp21", "EntityFrameworkCore30", false)]
        [InlineData(".NETCoreApp,Version=v3.1", null, "NetCoreApp31", "EntityFrameworkCore50", false)]
        // An unknown moniker falls back to the TargetFramework number: 2.0 is below 4.0.
        [InlineData(".NETStandard,Version=v2.0", null, "Net40", "EntityFrameworkCore30", true)]
        [InlineData("Silverlight,Version=v5.0", "SilverlightProject.IsSilverlightApplication", "Silverlight5", "EntityFrameworkCore30", false)]
        [InlineData("WindowsPhone,Version=v8.0", "WindowsPhoneProject.IsWindowsPhoneApplication", "WindowsPhone", "EntityFrameworkCore30", false)]
        [InlineData("DNX,Version=v4.5.1", "{8BB2217D-0F2D-49D1-97BC-3654ED321F3B}", "Net5", "EntityFrameworkCore30", false)]
        public void TargetFrameworkMapsToModelSettings(string moniker, string flag, string targetFramework, string version, bool appConfig)
        {
            var dte = new VsDte("17.0", NuGetRoot);
            var project = AddProject(dte, moniker, flag != null && flag.StartsWith("{") ? flag : VsProject.CSharpProjectKind);
            if (flag != null && !flag.StartsWith("{"))
                project.PropertyList.Add(flag, true);
            Assert.Equal(targetFramework, project.Proxy.GetTargetFramework().ToString());

            EntityContextModel model = null;
            Run(new EFCoreWizard { Drive = w => { model = (EntityContextModel)w.Model; return DialogResult.Cancel; } }, dte);
            Assert.Equal(targetFramework, model.Settings.TargetFramework.ToString());
            Assert.Equal(version, model.Settings.EntityFrameworkCoreVersion.ToString());
            Assert.Equal(appConfig, model.Settings.ConnectionStringInAppConfig);
            Assert.Equal("My_App", model.DefaultNamespace);
            Assert.Empty(project.Items.Items);
        }

        // App: Model1.efml, Models\Db\Shop.DAML, Models\Db\notes.txt.
        Project BuildTree()
        {
            var project = AddProject(new VsDte("17.0", NuGetRoot), ".NETFramework,Version=v4.7.2").Proxy;
            File.WriteAllText(Path.Combine(directory, "Model1.efml"), "");
            project.ProjectItems.AddFromFile(Path.Combine(directory, "Model1.efml"));
            var db = project.AddProjectFolder(@"Models\Db");
            foreach (var name in new[] { "Shop.DAML", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(directory, "Models", "Db", name), "");
                db.ProjectItems.AddFromFile(Path.Combine(directory, "Models", "Db", name));
            }
            return project;
        }

        [Fact]
        public void AddProjectFolderReusesFoldersAndModelItemsAreFoundAtAnyDepth()
        {
            var project = BuildTree();
            Assert.Equal("Sub", project.AddProjectFolder(@"MODELS\db\Sub").Name);
            Assert.True(Directory.Exists(Path.Combine(directory, "Models", "Db", "Sub")));
            Assert.Equal(2, project.ProjectItems.Count);
            Assert.Equal(new[] { "Model1.efml", "Shop.DAML" }, project.GetModelProjectItems().Select(i => i.Name));
        }

        [Theory]
        [InlineData(@"Models\Db", "Db")]
        [InlineData(@"models\DB", "Db")]
        [InlineData(@"Models\None", null)]
        [InlineData(@"Model1.efml\Db", "Model1.efml")]
        public void FindProjectFolder(string path, string expected)
        {
            Assert.Equal(expected, BuildTree().FindProjectFolder(path)?.Name);
        }
    }
}
