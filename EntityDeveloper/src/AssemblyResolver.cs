/*
 * Resolves failed assembly loads in the current AppDomain by looking for a matching file in a
 * fixed set of install directories. Subcribe stores the calling assembly and attaches a single
 * handler, and Unsubscribe detaches it and clears that assembly. The handler reads the stored
 * assembly's Location, so it depends on Subcribe having run first. The handler chooses a ".dll" or
 * ".exe" extension from the requested name's prefix and, when the redirect flag is set, returns an
 * already loaded assembly with the same simple name. Otherwise it probes the common program files
 * folder, its NET4 subfolder and the caller's folder, plus provider folders found in the registry
 * for data provider names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EntityDeveloper
{
	static class AssemblyResolver
	{
		#region LoadLibraryW Windows API

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr LoadLibraryW(IntPtr pPath);

		#endregion

		/// <summary>
		/// Subscribe to AppDomain.AssemblyResolve event for load direct assemblies
		/// before list of AppDomain.AssemblyResolve subscribers appears.
		/// </summary>
		public static void Subcribe(Assembly callingAssembly, bool useAlreadyLoadedAssembly = false)
		{
			if (callingAssembly == null)
				throw new ArgumentNullException("callingAssembly");

			// The flag is overwritten on every call, even when a handler is already attached, so a
			// later call changes how the existing handler behaves.
			AssemblyResolver.useBindingRedirectToLoadedAssembly = useAlreadyLoadedAssembly;

			// Only the first call stores callingAssembly and attaches the handler, so the event
			// never gets a second copy and later callers do not replace the stored assembly.
			if (AssemblyResolver.handler == null)
			{
				AssemblyResolver.callingAssembly = callingAssembly;
				AssemblyResolver.handler = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.handler;
			}
		}

		/// <summary>
		/// Unsubscribe from AppDomain.AssemblyResolve event
		/// </summary>
		public static void Unsubscribe()
		{
			if (AssemblyResolver.handler != null)
			{
				AssemblyResolver.callingAssembly = null;
				AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolver.handler;
				// Resetting the field to null lets a later Subcribe attach the handler again.
				AssemblyResolver.handler = null;
			}
		}

		/// <summary>
		/// Resolve Assemblies directly.
		/// </summary>
		static ResolveEventHandler handler;

		static Assembly callingAssembly;

		static bool useBindingRedirectToLoadedAssembly;

		public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// For a path-like name, the handler returns the calling assembly only when its
			// Location equals the name with each doubled backslash collapsed to one; otherwise it
			// goes on to the prefix checks.
			if (args.Name.Contains("\\"))
				// strange, but if file name is escaped by '\\', this code is called and an assembly can be incorrectly loaded
			{
				// give just a last chance to load
				var ca = AssemblyResolver.callingAssembly;
				if (ca.Location == args.Name.Replace("\\\\", "\\"))
					return ca;
			}
			string fileExtension = null;
			// "EntityDeveloper." is tested before the bare "EntityDeveloper" prefix, so
			// "EntityDeveloper.Core" gets ".dll" and "EntityDeveloper" gets ".exe". Other names
			// are rejected unless the redirect flag is set, in which case fileExtension stays
			// null.
			if (args.Name.StartsWith("Devart.") || args.Name.StartsWith("EntityDeveloper.") || args.Name.StartsWith("netstandard") || args.Name.StartsWith("Newtonsoft.Json"))
				fileExtension = ".dll";
			else
				if (args.Name.StartsWith("EntityDeveloper"))
					fileExtension = ".exe";
				else
					if (!AssemblyResolver.useBindingRedirectToLoadedAssembly)
						return null;

			// Parsing the display name drops version, culture and key, so only the simple name is
			// matched and used as the file name.
			var aname = new AssemblyName(args.Name);
			var assemblyName = aname.Name;

			if (AssemblyResolver.useBindingRedirectToLoadedAssembly)
			{
				// Returns the first loaded assembly with the same simple name, whatever its
				// version.
				var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);

				if (loadedAssembly != null)
					return loadedAssembly;

				// A name with an unknown prefix and no loaded match stops here because there is no
				// extension to probe with.
				if (fileExtension == null)
					return null;
			}

			try
			{
				var comDir = GetCommonDirectory();
				// Directories are probed in this order, and the first one that contains the file
				// wins.
				var list = new List<string>() { Path.Combine(comDir, "NET4"), comDir, Path.GetDirectoryName(AssemblyResolver.callingAssembly.Location) };

				if (args.Name.StartsWith("Devart.Data"))
				{
					list.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Devart\dotConnect\NET2"));

					if (args.Name.StartsWith("Devart.Data.") && args.Name.Contains(".Entity."))
					{
						// Passes everything before the first ".Entity." to the registry lookup,
						// which uses only the last dotted segment of it.
						var devartProviderFolder = GetDevartProviderFolder(args.Name.Remove(args.Name.IndexOf(".Entity.")));
						if (!string.IsNullOrEmpty(devartProviderFolder))
						{
							var efVersion = "";
							// The first EF marker found in the name decides the subfolder; if no
							// marker is present, no provider folder is added.
							if (args.Name.Contains(".EF1"))
								efVersion = @"\Entity\EF1";
							else if (args.Name.Contains(".EF4"))
								efVersion = @"\Entity\EF4";
							else if (args.Name.Contains(".EF5"))
								efVersion = @"\Entity\EF5";
							else if (args.Name.Contains(".EF6"))
								efVersion = @"\Entity\EF6";
							var dpf = devartProviderFolder + efVersion;

							if (!string.IsNullOrEmpty(efVersion) && Directory.Exists(dpf))
								list.Add(dpf);
						}
					}

				}

				var fileName = assemblyName + fileExtension;

				bool found = false;
				string filePath = null;
				foreach (string dllPath in list)
				{
					filePath = Path.Combine(dllPath, fileName);
					if (File.Exists(filePath))
					{
						found = true;
						break;
					}
				}

				if (!found)
					return null;
				// Any exception raised while probing or loading becomes null, which the runtime
				// treats as an unresolved assembly.
				return Assembly.LoadFrom(filePath);
			}
			catch
			{
				return null;
			}
		}

		static string GetCommonDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Devart\EntityDeveloper");
		}

		public static string GetDevartProviderFolder(string invariantName)
		{
			// With no dot, LastIndexOf returns -1 and the whole string is kept; "Data.MySql" gives
			// "MySql", which is then renamed "MySQL" to match the registry key.
			int lastPointIndex = invariantName.LastIndexOf('.');

			string shortInvariantName = invariantName.Substring(lastPointIndex + 1);

			if (shortInvariantName == "MySql")
			{
				shortInvariantName = "MySQL";
			}

			Microsoft.Win32.RegistryKey productNode = null;
			// A failure to open the key is treated the same as a missing key.
			try
			{
				productNode = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Devart\Installed Products\dotConnect\Net2\" + shortInvariantName, false);
			}
			catch
			{
			}

			if (productNode == null)
				return null;

			string uninstallPath;
			using (productNode)
				uninstallPath = productNode.GetValue("UninstallPath") as string;
			if (string.IsNullOrEmpty(uninstallPath))
				return null;

			int index = uninstallPath.IndexOf(@"\Uninstall");
			if (index < 0)
				return null;

			return uninstallPath.Substring(0, index);
		}
	}
}
