// Stands in for Visual Studio's template-wizard interface (Microsoft.VisualStudio.TemplateWizard
// .IWizard), which no package registry serves: VS calls it when it adds an item from a template.
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio.TemplateWizard
{
	public interface IWizard
	{
		void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);

		void ProjectFinishedGenerating(Project project);

		void ProjectItemFinishedGenerating(ProjectItem projectItem);

		bool ShouldAddProjectItem(string filePath);

		void BeforeOpeningFile(ProjectItem projectItem);

		void RunFinished();
	}
}
