using System;
using System.Collections.Generic;
using Devart.Common;
using EntityDeveloper;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// One instance serves a whole wizard run, so the package list one page handler builds
	/// reaches the handler of the next page.
	/// </summary>
	class WizardPageEventArgs : EventArgs
	{
		public WizardPageEventArgs(ContextModel model)
		{
			Model = model;
			DataModelNuGetPackages = new List<PackageInfo>();
		}

		public ContextModel Model { get; private set; }

		public List<PackageInfo> DataModelNuGetPackages { get; private set; }

		public bool AddNuGetPackages { get; set; }
	}
}
