// Part of the stand-in for Visual Studio's automation objects: EnvDTE.DTE, the running VS with
// its version, registry root and active projects. ExecuteCommand knows the Package Manager
// Console command and keeps what it is given to run; RegisterNuGet writes the key VS's NuGet
// installs (HKLM\<RegistryRoot>\InstalledProducts\NuGetPackage).
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using Microsoft.Win32;

namespace VsHost
{
	public class VsDte
	{
		public VsDte(string version, string registryRoot)
		{
			Version = version;
			RegistryRoot = registryRoot;
			Projects = new List<VsProject>();
			Commands = new List<string>();
			Proxy = VsObject.Create<DTE>(this);
		}

		public string Version { get; private set; }

		public string RegistryRoot { get; private set; }

		/// <summary>
		/// The projects selected in Solution Explorer.
		/// </summary>
		public List<VsProject> Projects { get; private set; }

		/// <summary>
		/// The Package Manager Console commands run so far.
		/// </summary>
		public List<string> Commands { get; private set; }

		public DTE Proxy { get; private set; }

		public object ActiveSolutionProjects
		{
			get { return Projects.Select(p => (object)p.Proxy).ToArray(); }
		}

		public void ExecuteCommand(string commandName, string commandArgs)
		{
			if (commandName != "View.PackageManagerConsole")
				throw new ArgumentException("Command \"" + commandName + "\" is not valid.");
			Commands.Add(commandArgs);
		}

		public void RegisterNuGet()
		{
			Registry.LocalMachine.CreateSubKey(RegistryRoot + @"\InstalledProducts\NuGetPackage").Close();
		}
	}
}
