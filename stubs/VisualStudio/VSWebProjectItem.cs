// Stands in for Visual Studio's VsWebSite interop interface VSWebProjectItem (a web site's
// project item), which no package registry serves; VsWebSite90.VSWebProjectItem2 extends it.
namespace VsWebSite
{
	public interface VSWebProjectItem
	{
	}
}
