using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.TemplateWizard;
using Devart.Common;
using Devart.Common.Vs;
using EntityDeveloper;
using EntityDeveloper.ConsoleApp;
using EntityFrameworkCore = EntityDeveloper.EntityFrameworkCore;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The add-item wizard Visual Studio starts from an item template: it creates a model with its
	/// ORM's predefined template, shows the model wizard and saves the model file into the active
	/// project itself.
	/// </summary>
	internal abstract class AddItemWizard : IWizard
	{
		protected DTE dte;

		protected abstract ModelDescriptor GetModelDescriptor();

		protected virtual void SetModelSettings(ContextModel model, DTE dte)
		{
		}

		protected abstract void UpdateWizardStarting(EntityModelWizard wizard);

		protected abstract void UpdateWizardFinished(EntityModelWizard wizard);

		protected virtual DialogResult ShowWizard(EntityModelWizard wizard)
		{
			return wizard.ShowDialog();
		}

		public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
		{
			dte = (DTE)automationObject;
			VSNet.Dte = dte;
			ModelDescriptor descriptor = GetModelDescriptor();
			ContextModel model = descriptor.CreateContextModel();
			InitSettingsCommand.ApplyTemplates(model, descriptor, descriptor.GetPredefinedTemplates().Select(t => t.Name));
			SetModelSettings(model, dte);
			using (EntityModelWizard wizard = new EntityModelWizard(model))
			{
				UpdateWizardStarting(wizard);
				try {
					if (ShowWizard(wizard) != DialogResult.OK)
						return;
				} finally {
					UpdateWizardFinished(wizard);
				}
			}

			Project project = GetActiveProject();
			if (project == null)
				return;
			string fileName;
			if (!replacementsDictionary.TryGetValue("$rootname$", out fileName) || string.IsNullOrEmpty(fileName))
				fileName = "Model";
			if (!descriptor.FileExtensions.Any(ext => fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
				fileName = Path.ChangeExtension(fileName, descriptor.FileExtensions[0]);
			fileName = Path.Combine((string)project.Properties.Item("FullPath").Value, fileName);
			Services.GetModelSerializer(model).Save(fileName);
			project.ProjectItems.AddFromFile(fileName);
		}

		public void ProjectFinishedGenerating(Project project)
		{
		}

		public void ProjectItemFinishedGenerating(ProjectItem projectItem)
		{
		}

		/// <summary>
		/// The wizard adds the model file itself, so the template's own file is not added.
		/// </summary>
		public bool ShouldAddProjectItem(string filePath)
		{
			return false;
		}

		public void BeforeOpeningFile(ProjectItem projectItem)
		{
		}

		public void RunFinished()
		{
		}

		protected Project GetActiveProject()
		{
			Array projects = dte.ActiveSolutionProjects as Array;
			return projects != null && projects.Length > 0 ? projects.GetValue(0) as Project : null;
		}

		/// <summary>
		/// The model settings name no validation framework, so no validation package is needed.
		/// </summary>
		protected void AddValidationPackageIfNeed(WizardPageEventArgs e)
		{
		}

		/// <summary>
		/// An EF Core model that reads its connection string from the app config needs
		/// System.Configuration.ConfigurationManager on .NET Core 2.0 or later.
		/// </summary>
		protected void AddConfigurationPackageIfNeed(WizardPageEventArgs e, bool isOldVs, Version targetFwVersion)
		{
			EntityFrameworkCore.EntityContextModel model = e.Model as EntityFrameworkCore.EntityContextModel;
			if (model != null && model.Settings.ConnectionStringInAppConfig && isOldVs && targetFwVersion >= new Version(0, 2, 0, 0))
				e.DataModelNuGetPackages.Add(new PackageInfo { PackageName = "System.Configuration.ConfigurationManager", IsPrerelease = true });
		}
	}
}
