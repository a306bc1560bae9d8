/*
 * Prepares new EF Core models inside Visual Studio and installs the NuGet packages they depend on.
 * SetModelSettings seeds the model from the first active project: its default namespace, its
 * target framework, and an EF Core version derived from that framework. Leaving the model-specific
 * page builds e.DataModelNuGetPackages from the provider invariant name, the chosen EF Core
 * version, the project style and the target framework moniker, and sets e.AddNuGetPackages.
 * Leaving the data context page installs that list. ProjectExtensions supplies framework detection
 * and project-tree lookups, and NuGetLoader checks the registry for NuGet and picks an installer
 * by Visual Studio version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;
using Devart.Common;
using Devart.Common.Design;
using Devart.Common.Vs;
using Devart.Shell;
using Devart.Shell.ServiceManager;
using VsWebSite;
using VSLangProj;
using Microsoft.VisualStudio;
using EntityDeveloper;
using EntityFrameworkCore = EntityDeveloper.EntityFrameworkCore;

namespace Devart.EntityDeveloper.Vs
{
	internal class EFCoreAddItemWizard : AddItemWizard
	{
		protected override ModelDescriptor GetModelDescriptor()
		{
			return EdConfiguration.GetEFCoreDescriptor();
		}

		protected override void SetModelSettings(ContextModel model, DTE dte)
		{
			base.SetModelSettings(model, dte);

			// The cast assumes the descriptor produced an EF Core context model; any other model
			// type throws here, outside the try block.
			EntityFrameworkCore.EntityContextModel efCoreModel = (EntityFrameworkCore.EntityContextModel)model;
			Project activeProject = null;
			Array activeProjects = dte.ActiveSolutionProjects as Array;
			if (activeProjects.Length > 0)
			{
				string defaultNamespace = string.Empty;
				// Everything in the try is best-effort: a throw skips the remaining settings in
				// the block, but a namespace already read is still applied after it.
				try
				{
					activeProject = (Project)activeProjects.GetValue(0);
					defaultNamespace = activeProject.Properties.Item("DefaultNamespace").Value as string;
					efCoreModel.Settings.TargetFramework = activeProject.GetTargetFramework();
					// EF Core 3.0 is the default; only targets for which IsDotNet is false reach
					// the adjustments below.
					efCoreModel.Settings.EntityFrameworkCoreVersion = EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30;
					if (!model.Settings.TargetFramework.IsDotNet())
					{
						efCoreModel.Settings.ConnectionStringInAppConfig = false;
						if (model.Settings.TargetFramework.IsNetCore())
						{
							// This relies on TargetFramework members being ordered by version.
							// Examples: NetCoreApp30 or later gives 5.0, NetCoreApp22 and NetCoreApp21
							// give 3.0, NetCoreApp20 gives 2.2, and NetCoreApp10 gives 1.0.
							if (model.Settings.TargetFramework >= TargetFramework.NetCoreApp30)
								efCoreModel.Settings.EntityFrameworkCoreVersion = EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore50;
							else if (model.Settings.TargetFramework == TargetFramework.NetCoreApp21)
								efCoreModel.Settings.EntityFrameworkCoreVersion = EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30;
							else if (model.Settings.TargetFramework == TargetFramework.NetCoreApp20)
								efCoreModel.Settings.EntityFrameworkCoreVersion = EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore22;
							else if (model.Settings.TargetFramework == TargetFramework.NetCoreApp10)
								efCoreModel.Settings.EntityFrameworkCoreVersion = EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore10;
						}
					}
				}
				catch { }

				// Placed after the try so that a namespace read before a later failure still takes
				// effect; NamesValidator turns it into a valid identifier.
				if (!string.IsNullOrEmpty(defaultNamespace))
					efCoreModel.DefaultNamespace = NamesValidator.GetValidIdentifier(defaultNamespace);
			}
		}


		/// <summary>
		/// Kept in fields so UpdateWizardFinished can unsubscribe the same delegate instances.
		/// </summary>
		WizardPageEventHandler EntityFrameworkModelWizardDataContextPage_Switching;
		WizardPageEventHandler EFCoreSettingsPage_Switching;

		protected override void UpdateWizardStarting(EntityModelWizard wizard)
		{
			EntityFrameworkModelWizardDataContextPage_Switching = new WizardPageEventHandler(EntityFrameworkModelWizardDataContextPage_EnterNextPage);
			wizard.ContextModelSpecificPageSwitching += EntityFrameworkModelWizardDataContextPage_Switching;

			EFCoreSettingsPage_Switching = new WizardPageEventHandler(EFCoreSettingsPage_EnterNextPage);
			wizard.DataContextPageSwitching += EFCoreSettingsPage_Switching;
		}

		protected override void UpdateWizardFinished(EntityModelWizard wizard)
		{
			wizard.ContextModelSpecificPageSwitching -= EntityFrameworkModelWizardDataContextPage_Switching;
			wizard.DataContextPageSwitching -= EFCoreSettingsPage_Switching;
		}

		/// <summary>
		/// Runs when the wizard leaves the model-specific page; with no active project it adds
		/// nothing and leaves AddNuGetPackages unchanged.
		/// </summary>
		void EntityFrameworkModelWizardDataContextPage_EnterNextPage(object sender, WizardPageEventArgs e)
		{
			Project activeProject = GetActiveProject();
			if (activeProject == null)
				return;
			EntityFrameworkCore.EntityContextModel dataModel = (EntityFrameworkCore.EntityContextModel)e.Model;

			string invariantName = dataModel.GetProviderName();
			bool isOldVs = activeProject.IsOldVsProject();
			Version targetFwVersion = VSNet.ParseMonikerToVersion(Convert.ToInt32(activeProject.Properties.Item("TargetFramework").Value));
			Version version = VSNet.GetVsVersion() == VsVersion.VsNet2012 ? new Version(0, 4, 6, 2) : new Version(0, 4, 6, 1);
			// Every branch below assigns this value; it becomes IsPrerelease on the main and
			// proxies packages and also gates AddNuGetPackages.
			bool isRelease;

			PackageInfo efCorePackageInfo = new PackageInfo();
			PackageInfo efCoreProxiesPackageInfo = new PackageInfo();
			// The proxies entry is added only when the model uses lazy-loading proxies and no
			// branch below clears its name.
			efCoreProxiesPackageInfo.PackageName = "Microsoft.EntityFrameworkCore.Proxies";

			// Appended after the main and proxies packages, in insertion order.
			List<PackageInfo> additionalPackages = new List<PackageInfo>();

			// Providers recognised by ProvidersManager get packages named after their own
			// invariant name; all others get a package name from GetThirdPartyNuGetPackageName.
			if (ProvidersManager.IsDevartProvider(invariantName))
			{
				// Spatial support here needs EF Core 3.0 or later, while the other branch accepts
				// 2.2 as well.
				bool useNetTopologySuite = dataModel.Settings.EntityFrameworkCoreVersion >= EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30 && dataModel.HasSpatials;

				if (isOldVs)
				{
					// For an invariant name X the package is X.EFCore, or
					// X.EFCore.NetTopologySuite when spatial types are used.
					efCorePackageInfo.PackageName = invariantName + ".EFCore";
					if (useNetTopologySuite)
						efCorePackageInfo.PackageName = efCorePackageInfo.PackageName + ".NetTopologySuite";

					// The version and feed source come from the EFCore configuration section;
					// without that section the version stays unset.
					EntityFrameworkCore.Configuration.EntityConfigurationSection efCoreConfiguration = ProductInfo.OpenConfiguration().GetSection("entityDeveloper/EFCore") as EntityFrameworkCore.Configuration.EntityConfigurationSection;
					if (efCoreConfiguration != null)
					{
						#region install packages

						switch (invariantName) {
							case "Devart.Data.PostgreSql":
								efCorePackageInfo.PackageVersion = efCoreConfiguration.PgSqlNugetVersion;
								efCorePackageInfo.Source = efCoreConfiguration.PgSqlNugetSource;
								break;
							case "Devart.Data.MySql":
								efCorePackageInfo.PackageVersion = efCoreConfiguration.MySqlNugetVersion;
								efCorePackageInfo.Source = efCoreConfiguration.MySqlNugetSource;
								break;
							case "Devart.Data.Oracle":
								efCorePackageInfo.PackageVersion = efCoreConfiguration.OracleNugetVersion;
								efCorePackageInfo.Source = efCoreConfiguration.OracleNugetSource;
								break;
							case "Devart.Data.SQLite":
								efCorePackageInfo.PackageVersion = efCoreConfiguration.SQLiteNugetVersion;
								efCorePackageInfo.Source = efCoreConfiguration.SQLiteNugetSource;
								break;
							default:
								efCorePackageInfo.PackageVersion = null; break;
						}
						#endregion 
					}

					// Old-style projects always count as a release here, whatever their framework.
					isRelease = true;
					if (dataModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30)
					{
						efCoreProxiesPackageInfo.PackageVersion = "3.1.10";
					}
					else if (dataModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore22)
					{
						// For 2.2 the provider package itself moves to the extras with the
						// configured version, and the main entry becomes Relational 2.2.6,
						// matching the proxies version.
						additionalPackages.Add(new PackageInfo { PackageName = invariantName, PackageVersion = efCorePackageInfo.PackageVersion, IsPrerelease = true });
						efCorePackageInfo.PackageName = "Microsoft.EntityFrameworkCore.Relational";
						efCorePackageInfo.PackageVersion = "2.2.6";
						efCoreProxiesPackageInfo.PackageVersion = "2.2.6";
					}
					else if (dataModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore10)
					{
						// EF Core 1.0 gets no proxies package.
						efCoreProxiesPackageInfo.PackageName = null;
					}
				}
				else
				{
					// SDK-style projects use the Relational package as the main entry, with its
					// version chosen by target framework.
					efCorePackageInfo.PackageName = "Microsoft.EntityFrameworkCore.Relational";

					#region version setup

					if (targetFwVersion < version) {
						efCorePackageInfo.PackageVersion = "1.1.5";
						efCoreProxiesPackageInfo.PackageName = null;
						isRelease = targetFwVersion >= new Version(0, 4, 5, 1);
					} else {
						efCorePackageInfo.PackageVersion = "3.1.10";
						isRelease = targetFwVersion >= new Version(0, 4, 6, 0);
					}

					#endregion

					// Spatial models add NetTopologySuite 2.1.0, plus the two SpatiaLite packages
					// when the provider is Devart.Data.SQLite.
					if (useNetTopologySuite)
					{
						additionalPackages.Add(new PackageInfo { PackageName = "NetTopologySuite", PackageVersion = "2.1.0", IsPrerelease = true });
						if (invariantName == "Devart.Data.SQLite") {
							additionalPackages.Add(new PackageInfo { PackageName = "NetTopologySuite.IO.SpatiaLite", PackageVersion = "2.0.0", IsPrerelease = true });
							additionalPackages.Add(new PackageInfo { PackageName = "mod_spatialite", PackageVersion = "4.3.0.1", IsPrerelease = true });
						}
					}
				}
			}
			else
			{
				// Third-party providers accept spatial types from EF Core 2.2 on.
				bool useNetTopologySuite = dataModel.Settings.EntityFrameworkCoreVersion >= EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore22 && dataModel.HasSpatials;
				efCorePackageInfo.PackageName = EFCoreAddItemWizard.GetThirdPartyNuGetPackageName(invariantName, useNetTopologySuite);

				#region setup version

				if (dataModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore10 ||
					(!isOldVs && targetFwVersion < version) ||
					(isOldVs && targetFwVersion < new Version(0, 2, 0, 0))) {
					switch (invariantName) {
						case "System.Data.SqlClient":
							efCorePackageInfo.PackageVersion = "1.1.5";
							break;
						case "System.Data.SqlServerCe.3.5":
						case "System.Data.SqlServerCe.4.0":
							efCorePackageInfo.PackageVersion = "1.1.0.2";
							break;
						case "Microsoft.Data.SQLite":
						case "System.Data.SQLite":
							efCorePackageInfo.PackageVersion = "1.1.5";
							break;
						case "Npgsql":
							efCorePackageInfo.PackageVersion = "1.1.1";
							break;
						case "IBM.Data.DB2":
							efCorePackageInfo.PackageVersion = "1.1.1.101";
							break;
						case "MySql.Data.MySqlClient":
						case "MySqlConnector":
						case "FirebirdSql.Data.FirebirdClient":
							// These providers are left without a pinned version in this range.
							efCorePackageInfo.PackageVersion = null;
							break;
						default:
							efCorePackageInfo.PackageVersion = "1.1.5";
							break;
					}

					// Old-style projects always pass; SDK-style ones need at least 0.4.5.1.
					isRelease = isOldVs || targetFwVersion >= new Version(0, 4, 5, 1);
					efCoreProxiesPackageInfo.PackageName = null;
				} else if (dataModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore22)
				{
					// For 2.2 each listed provider gets its own main and proxies versions;
					// unlisted providers keep null versions.
					switch (invariantName) {
						case "System.Data.SqlClient":
							efCorePackageInfo.PackageVersion = "2.2.6";
							efCoreProxiesPackageInfo.PackageVersion = "2.2.6";
							break;
						case "Microsoft.Data.SQLite":
						case "System.Data.SQLite":
							efCorePackageInfo.PackageVersion = "2.2.6";
							efCoreProxiesPackageInfo.PackageVersion = "2.2.6";
							break;
						case "Oracle.DataAccess.Client":
						case "Oracle.ManagedDataAccess.Client":
							efCorePackageInfo.PackageVersion = "2.19.90";
							efCoreProxiesPackageInfo.PackageVersion = "2.1.14";
							break;
						case "MySql.Data.MySqlClient":
							efCorePackageInfo.PackageVersion = "6.10.9";
							// MySql.Data gets no proxies package for 2.2.
							efCoreProxiesPackageInfo.PackageName = null;
							break;
						case "MySqlConnector":
							efCorePackageInfo.PackageVersion = "2.2.6";
							efCoreProxiesPackageInfo.PackageVersion = "2.2.6";
							break;
						case "Npgsql":
							efCorePackageInfo.PackageVersion = "2.2.4";
							efCoreProxiesPackageInfo.PackageVersion = "2.2.4";
							break;
						case "FirebirdSql.Data.FirebirdClient":
							efCorePackageInfo.PackageVersion = "7.1.1";
							efCoreProxiesPackageInfo.PackageVersion = "2.2.3";
							break;
						default:
							break;
					} 
					isRelease = true;
				} else if (dataModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30)
				{
					// Only four providers are pinned for 3.0; every other provider keeps null
					// versions.
					switch (invariantName) {
						case "System.Data.SqlClient":
							efCorePackageInfo.PackageVersion = "3.1.10";
							efCoreProxiesPackageInfo.PackageVersion = "3.1.10";
							break;
						case "Microsoft.Data.SQLite":
						case "System.Data.SQLite":
							efCorePackageInfo.PackageVersion = "3.1.10";
							efCoreProxiesPackageInfo.PackageVersion = "3.1.10";
							break;
						case "MySqlConnector":
							efCorePackageInfo.PackageVersion = "3.2.4";
							efCoreProxiesPackageInfo.PackageVersion = "3.2.4";
							break;
						case "Npgsql":
							efCorePackageInfo.PackageVersion = "3.1.4";
							efCoreProxiesPackageInfo.PackageVersion = "3.1.4";
							break;

					} 
					isRelease = true;
				} else {
					efCorePackageInfo.PackageVersion = null;
					efCoreProxiesPackageInfo.PackageVersion = null;
					isRelease = isOldVs || targetFwVersion >= new Version(0, 4, 6, 0);
				}

				#endregion
			}

			efCorePackageInfo.IsPrerelease = isRelease;
			efCorePackageInfo.IncludePrerelease = false;

			// The main entry is skipped only when no name was set.
			if (!string.IsNullOrEmpty(efCorePackageInfo.PackageName))
				e.DataModelNuGetPackages.Add(efCorePackageInfo);

			if (dataModel.Settings.UseLazyLoadingProxies)
			{
				if (!string.IsNullOrEmpty(efCoreProxiesPackageInfo.PackageName))
				{
					efCoreProxiesPackageInfo.IsPrerelease = isRelease;
					e.DataModelNuGetPackages.Add(efCoreProxiesPackageInfo);
				}
			}
			// Append order is main, proxies, extras, then the configuration, validation and
			// hierarchy-id packages added by the helpers below.
			if (additionalPackages != null)
				e.DataModelNuGetPackages.AddRange(additionalPackages);

			AddConfigurationPackageIfNeed(e, isOldVs, targetFwVersion);

			AddValidationPackageIfNeed(e);

			SetEFCoreServices(e, invariantName);

			// The data context page installs only when NuGet is present and isRelease is true.
			e.AddNuGetPackages = NuGetLoader.IsAvailable(dte) && isRelease;
		}

		void EFCoreSettingsPage_EnterNextPage(object sender, WizardPageEventArgs e)
		{
			// Installs the list built on the previous page, checking NuGet availability again in
			// case it changed.
			if (!e.AddNuGetPackages)
				return;

			Project activeProject = GetActiveProject();
			if (activeProject == null)
				return;

			if (NuGetLoader.IsAvailable(dte))
			{
				string projectName = activeProject.Name;
				NuGetLoader.InstallPackage(dte, e.DataModelNuGetPackages, projectName);
			}
		}

		/// <summary>
		/// Maps a provider invariant name to its EF Core package. Only SQL Server, SQLite and
		/// Npgsql have spatial variants, and unknown names fall back to Relational, so the result
		/// is never null.
		/// </summary>
		public static string GetThirdPartyNuGetPackageName(string currentInvariantName, bool useNetTopologySuite) {
			string packageName;
			switch (currentInvariantName) {
				case "System.Data.SqlClient":
					if (useNetTopologySuite)
						packageName = "Microsoft.EntityFrameworkCore.SqlServer.NetTopologySuite";
					else
						packageName = "Microsoft.EntityFrameworkCore.SqlServer";
					break;
				case "System.Data.SqlServerCe.3.5":
					packageName = "EntityFrameworkCore.SqlServerCompact35";
					break;
				case "System.Data.SqlServerCe.4.0":
					packageName = "EntityFrameworkCore.SqlServerCompact40";
					break;
				case "Microsoft.Data.SQLite":
				case "System.Data.SQLite":
					if (useNetTopologySuite)
						packageName = "Microsoft.EntityFrameworkCore.Sqlite.NetTopologySuite";
					else
						packageName = "Microsoft.EntityFrameworkCore.SQLite";
					break;
				case "Npgsql":
					if (useNetTopologySuite)
						packageName = "Npgsql.EntityFrameworkCore.PostgreSQL.NetTopologySuite";
					else
						packageName = "NpgSql.EntityFrameworkCore.PostgreSQL";
					break;
				case "IBM.Data.DB2":
					packageName = "IBM.EntityFrameworkCore";
					break;
				case "MySql.Data.MySqlClient":
					packageName = "MySql.Data.EntityFrameworkCore";
					break;
				case "MySqlConnector":
					packageName = "Pomelo.EntityFrameworkCore.MySql";
					break;
				case "Oracle.ManagedDataAccess.Client":
				case "Oracle.DataAccess.Client":
					packageName = "Oracle.EntityFrameworkCore";
					break;
				case "FirebirdSql.Data.FirebirdClient":
					packageName = "FirebirdSql.EntityFrameworkCore.Firebird";
					break;
				default:
					packageName = "Microsoft.EntityFrameworkCore.Relational";
					break;
			}
			return packageName;
		}
		/// <summary>
		/// Adds the hierarchy-id package only for System.Data.SqlClient models that use HierarchyId
		/// with EF Core 3.0 or later; it is pinned to 1.1.1 for 3.0 exactly and left unversioned
		/// above that.
		/// </summary>
		void SetEFCoreServices(WizardPageEventArgs e, string invariantName) {
			if (invariantName == "System.Data.SqlClient") {
				EntityFrameworkCore.EntityContextModel efCoreModel = (EntityFrameworkCore.EntityContextModel)e.Model;
				if (efCoreModel.Settings.EntityFrameworkCoreVersion >= EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30 && efCoreModel.HasHierarchyId) {
					PackageInfo hierarchyPckg = new PackageInfo();
					hierarchyPckg.PackageName = "EntityFrameworkCore.SqlServer.HierarchyId";
					hierarchyPckg.IsPrerelease = true;
					if (efCoreModel.Settings.EntityFrameworkCoreVersion == EntityFrameworkCore.EntityFrameworkCoreVersion.EntityFrameworkCore30) {
						hierarchyPckg.PackageVersion = "1.1.1";
					}
					e.DataModelNuGetPackages.Add(hierarchyPckg);
				}
			}
		}
	}

	internal static class ProjectExtensions
	{
		/// <summary>
		/// Resolution order is the TryGetTargetFramework result, then the Windows Phone flag, the
		/// Silverlight flag and the ASP.NET 5 check, and finally the numeric moniker. Property
		/// lookups that throw are skipped.
		/// </summary>
		public static TargetFramework GetTargetFramework(this Project project)
		{
			TargetFramework targetFramework;
			if (project.TryGetTargetFramework(out targetFramework))
				return targetFramework;
			try {
				Property prop = project.Properties.Item("WindowsPhoneProject.IsWindowsPhoneApplication");
				if (prop != null) {
					// Empty string values are skipped because Convert.ToBoolean throws on them;
					// non-string values go straight to conversion.
					if (!(prop.Value is string) || !string.IsNullOrEmpty(prop.Value as string)) {
						if (Convert.ToBoolean(prop.Value))
							return TargetFramework.WindowsPhone;
					}
				}
			} catch { }
			try { 
				Property prop = project.Properties.Item("SilverlightProject.IsSilverlightApplication");
				if (prop != null) {
					if (!(prop.Value is string) || !string.IsNullOrEmpty(prop.Value as string)) {
						if (Convert.ToBoolean(prop.Value))
							return TargetFramework.Silverlight5;
					}
				}
			} catch { }
			if (project.IsAspNet5())
				return TargetFramework.Net5;
			Version targetFwVersion = VSNet.ParseMonikerToVersion(Convert.ToInt32(project.Properties.Item("TargetFramework").Value));
			// Example: (0,4,5,1) maps to Net451. Anything below (0,4,5,0) maps to Net40.
			if (targetFwVersion >= new Version(0, 4, 5, 2))
				return TargetFramework.Net452;
			if (targetFwVersion >= new Version(0, 4, 5, 0))
				return TargetFramework.Net451;
			return TargetFramework.Net40;
		}

		public static ProjectItem FindProjectItem(this Project project, string itemName)
		{
			return FindProjectItemRecursive(project.ProjectItems, itemName);
		}

		/// <summary>
		/// Returns every item, at any depth, whose name ends with one of these model extensions,
		/// ignoring case.
		/// </summary>
		public static List<ProjectItem> GetModelProjectItems(this Project project) {
			string[] extensions = new string[] { ".edml", ".efml", ".lqml", ".hbml", ".daml" };
			return FindProjectItemsByExtensions(project.ProjectItems, extensions);
		}
		/// <summary>
		/// Splits the path on backslashes and walks it level by level, reusing folders matched
		/// case-insensitively and creating missing ones; it returns the deepest folder. For
		/// example, "A\B" with A already present creates only B inside A.
		/// </summary>
		public static ProjectItem AddProjectFolder(this Project project, string folderName){
			string[] folders = folderName.Split('\\');
			ProjectItems items = project.ProjectItems;
			ProjectItem newItem = null;
			for (int i = 0; i < folders.Length; i++) {
				newItem = ProjectExtensions.FindChildItem(items, folders[i]);
				if (newItem == null) {
					newItem = items.AddFolder(folders[i], EnvDTE.Constants.vsProjectItemKindPhysicalFolder);
				}
				items = newItem.ProjectItems;
			}
			return newItem;
		}
		/// <summary>
		/// Walks the path without creating anything. It returns null at the first missing segment,
		/// or returns the item reached if that item has no child collection.
		/// </summary>
		public static ProjectItem FindProjectFolder(this Project project, string folderName) {
			string[] folders = folderName.Split('\\');
			ProjectItems items = project.ProjectItems;
			ProjectItem newItem = null;
			for (int i = 0; i < folders.Length; i++) {
				newItem = ProjectExtensions.FindChildItem(items, folders[i]);
				if (newItem == null || newItem.ProjectItems == null) {
					break;
				}
				items = newItem.ProjectItems;
			}
			return newItem;
		}
		public static ProjectItem FindProjectItem(this ProjectItems projectItems, string itemName) {
			return FindProjectItemRecursive(projectItems, itemName);
		}

		/// <summary>
		/// Depth-first and pre-order: each item is compared before its children, so the first match
		/// in tree order wins.
		/// </summary>
		private static ProjectItem FindProjectItemRecursive(ProjectItems projectItems, string itemName)
		{
			foreach (ProjectItem projectItem in projectItems)
			{
				if (string.Compare(projectItem.Name, itemName, StringComparison.InvariantCultureIgnoreCase) == 0)
					return projectItem;
				if (projectItem.ProjectItems != null)
				{
					ProjectItem item = FindProjectItem(projectItem.ProjectItems, itemName);
					if (item != null)
						return item;
				}
			}
			return null;
		}
		/// <summary>
		/// Searches direct children only, unlike FindProjectItemRecursive.
		/// </summary>
		private static ProjectItem FindChildItem(ProjectItems projectItems, string itemName) {
			foreach (ProjectItem projectItem in projectItems) {
				if (string.Compare(projectItem.Name, itemName, StringComparison.InvariantCultureIgnoreCase) == 0)
					return projectItem;
			}
			return null;
		}

		/// <summary>
		/// Items that do not match are still searched, so matches nested under them are found.
		/// </summary>
		public static List<ProjectItem> FindProjectItemsByExtensions(ProjectItems projectItems, string[] extensions) {
			List<ProjectItem> result = new List<ProjectItem>();
			foreach (ProjectItem projectItem in projectItems) {
				if (extensions.Any(ext => projectItem.Name.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase)))
					result.Add(projectItem);
				if (projectItem.ProjectItems != null){
					result.AddRange(FindProjectItemsByExtensions(projectItem.ProjectItems, extensions));
				}
			}
			return result;

		}

	}

	static class NuGetLoader
	{
		private const string PackageComponentName = "Entity Developer";
		public static bool IsAvailable(DTE dte) {
			// NuGet counts as available only when HKLM\<RegistryRoot>\InstalledProducts has a
			// subkey named "NuGetPackage"; registry names ignore case (Mono stores them lowercased).
			string regKeyName = dte.RegistryRoot;
			RegistryKey registryRoot = Registry.LocalMachine.OpenSubKey(regKeyName + "\\InstalledProducts", false);
			if (registryRoot == null)
				return false;
			using (registryRoot)
				return registryRoot.GetSubKeyNames().Any(packageName => string.Equals(packageName, "NuGetPackage", StringComparison.OrdinalIgnoreCase));
		}
	
		/// <summary>
		/// Activates the output window and pumps messages before installing so progress shows. VS
		/// 2013 or later uses NuGetNewExecutor with dte and rootName, and older versions use
		/// NuGetOldExecutor without them. Any exception is swallowed, and the window is shown again
		/// without activation afterwards.
		/// </summary>
		public static void InstallPackage(DTE dte, List<PackageInfo> packages, string targetProject, string rootName = null) {
			Devart.Shell.ServiceManager.Output.Window.Activate();
			Application.DoEvents();
			try {
				if (VSNet.GetVsVersion() >= VsVersion.VsNet2013)
					NuGetNewExecutor.InstallPackage(dte, packages, targetProject, rootName);
				else
					NuGetOldExecutor.InstallPackage(packages, targetProject);
			}
			catch {
			}
			Devart.Shell.ServiceManager.Output.Window.ShowNoActivate();
			Application.DoEvents();
		}
	
	}
}
