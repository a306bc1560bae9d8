// Stands in for Visual Studio's Microsoft.VisualStudio.TemplateWizard.WizardRunKind (what a
// template wizard is started for), which no package registry serves.
namespace Microsoft.VisualStudio.TemplateWizard
{
	public enum WizardRunKind
	{
		AsNewProject,
		AsMultiProject,
		AsNewItem
	}
}
