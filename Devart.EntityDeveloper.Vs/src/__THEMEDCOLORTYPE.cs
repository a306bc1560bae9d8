/*
 * Tells a background color from a foreground color, with explicit values 0 and 1.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing.Design;
using Microsoft.VisualStudio.Shell;


namespace Devart.EntityDeveloper.Vs
{
    public enum __THEMEDCOLORTYPE
    {
        TCT_Background = 0,
        TCT_Foreground = 1
    }
}
