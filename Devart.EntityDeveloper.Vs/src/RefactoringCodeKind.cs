/*
 * Lists the kinds of code name a refactoring can target, numbered 0 to 4 in declaration order.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio;

namespace Devart.EntityDeveloper.Vs
{
    enum RefactoringCodeKind
    {
        ClassName,
        EnumName,
        PropertyName,
        EnumMemberName,
        Namespace
    }
}
