/*
 * Declares the delegate type for the wizard's page-switching events, which carry the shared page
 * arguments.
 */
namespace Devart.EntityDeveloper.Vs
{
	delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);
}
