/*
 * Configures the add-item wizard for one model kind. It supplies the model descriptor and copies
 * the first active project's default namespace into the new model. It also hooks two wizard page
 * transitions: the first lists the NuGet packages the model needs and records whether NuGet can be
 * used, and the second installs that list into the active project. UpdateWizardStarting and
 * UpdateWizardFinished must be called as a pair, because the delegates stored between them are
 * what let the handlers be detached.
 */
using System;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;
using Devart.Common;
using Devart.Common.Vs;
using Devart.Shell;
using Devart.Shell.ServiceManager;
using VsWebSite;
using VSLangProj;
using Microsoft.VisualStudio;
using EntityDeveloper;
using DataAccess = EntityDeveloper.DataAccess;

namespace Devart.EntityDeveloper.Vs
{
	internal class DataAccessAddItemWizard : AddItemWizard
	{
		protected override ModelDescriptor GetModelDescriptor()
		{
			return EdConfiguration.GetDataAccessDescriptor();
		}

		protected override void SetModelSettings(ContextModel model, DTE dte)
		{
			base.SetModelSettings(model, dte);

			Array activeProjects = dte.ActiveSolutionProjects as Array;
			if (activeProjects.Length > 0)
			{
				string defaultNamespace = string.Empty;
				// Any failure reading the project property leaves the namespace empty, so the
				// model keeps whatever namespace the base settings gave it.
				try
				{
					defaultNamespace = (activeProjects.GetValue(0) as Project).Properties.Item("DefaultNamespace").Value as string;
				}
				catch { }

				if (!string.IsNullOrEmpty(defaultNamespace))
					(model as DataAccess.DataAccessContextModel).DefaultNamespace = NamesValidator.GetValidIdentifier(defaultNamespace);
			}
		}


		/// <summary>
		/// The delegates are kept in fields so UpdateWizardFinished removes exactly the instances
		/// that UpdateWizardStarting attached.
		/// </summary>
		WizardPageEventHandler DataAccessModelWizardDataContextPage_Switching;
		WizardPageEventHandler DataAccessDataContextPage_Switching;

		protected override void UpdateWizardStarting(EntityModelWizard wizard)
		{
			DataAccessModelWizardDataContextPage_Switching = new WizardPageEventHandler(DataAccessModelWizardDataContextPage_EnterNextPage);
			wizard.ContextModelSpecificPageSwitching += DataAccessModelWizardDataContextPage_Switching;

			DataAccessDataContextPage_Switching = new WizardPageEventHandler(DataAccessDataContextPage_EnterNextPage);
			wizard.DataContextPageSwitching += DataAccessDataContextPage_Switching;
		}

		protected override void UpdateWizardFinished(EntityModelWizard wizard)
		{
			wizard.ContextModelSpecificPageSwitching -= DataAccessModelWizardDataContextPage_Switching;
			wizard.DataContextPageSwitching -= DataAccessDataContextPage_Switching;
		}

		void DataAccessModelWizardDataContextPage_EnterNextPage(object sender, WizardPageEventArgs e)
		{
			// Always adds the same package, with no pinned version, before any validation package.
			PackageInfo telerikDataAccessPackageInfo = new PackageInfo();
			telerikDataAccessPackageInfo.PackageName = "Telerik.DataAccess.Fluent";
			telerikDataAccessPackageInfo.IsPrerelease = true;
			telerikDataAccessPackageInfo.PackageVersion = null;
			telerikDataAccessPackageInfo.IncludePrerelease = false;

			e.DataModelNuGetPackages.Add(telerikDataAccessPackageInfo);

			AddValidationPackageIfNeed(e);

			// The data context page handler reads this flag and installs nothing when it is false.
			e.AddNuGetPackages = NuGetLoader.IsAvailable(dte);
		}

		void DataAccessDataContextPage_EnterNextPage(object sender, WizardPageEventArgs e)
		{
			// Installs only when the earlier page built the list and found NuGet, with no active
			// project, or when NuGet has disappeared since that check.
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
	}
}
