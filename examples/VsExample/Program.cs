using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TemplateWizard;
using VsHost;

/// <summary>
/// Plays Visual Studio 2022 with NuGet: one active C# project, ConsoleApp1 (namespace
/// ConsoleApp1, .NET Framework 4.7.2), to which the add-item wizard named by the argument
/// (efcore or dataaccess) adds Model1. Prints the package commands that reached VS and the files
/// added to the project.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		string kind = args.Length > 0 ? args[0] : "";
		string wizardType = kind == "efcore" ? "EFCoreAddItemWizard" : kind == "dataaccess" ? "DataAccessAddItemWizard" : null;
		if (wizardType == null)
		{
			Console.Error.WriteLine("usage: VsExample efcore|dataaccess");
			return 1;
		}

		VsDte dte = new VsDte("17.0", @"Software\Microsoft\VisualStudio\17.0");
		dte.RegisterNuGet();
		string directory = Path.Combine(Path.GetTempPath(), "VsExample", "ConsoleApp1");
		if (Directory.Exists(directory))
			Directory.Delete(directory, true);
		VsProject project = new VsProject(dte, "ConsoleApp1", directory, "ConsoleApp1", ".NETFramework,Version=v4.7.2");
		dte.Projects.Add(project);

		// As VS does: the wizard class named in the item template, created by reflection.
		Type type = typeof(IWizard).Assembly.GetType("Devart.EntityDeveloper.Vs." + wizardType, true);
		IWizard wizard = (IWizard)Activator.CreateInstance(type, true);
		wizard.RunStarted(dte.Proxy, new Dictionary<string, string> { { "$rootname$", "Model1" } }, WizardRunKind.AsNewItem, new object[0]);
		wizard.RunFinished();

		foreach (string command in dte.Commands)
			Console.WriteLine("PM> " + command);
		foreach (VsProjectItem item in project.Items.Items)
			Console.WriteLine("Added to " + project.Name + ": " + item.FullPath);
		return 0;
	}
}
