/*
 * Per-model settings: the templates to run, the files the last generation listed, and the target
 * framework, which starts as Net40, the enum's first member.
 */
using System.Collections.Generic;

namespace EntityDeveloper
{
	class ModelSettings
	{
		public ModelSettings()
		{
			Templates = new List<ModelTemplate>();
			GeneratedFiles = new List<GeneratedFile>();
		}

		public List<ModelTemplate> Templates { get; private set; }

		public List<GeneratedFile> GeneratedFiles { get; private set; }

		public TargetFramework TargetFramework { get; set; }

		public void AddTemplate(ModelTemplate template)
		{
			Templates.Add(template);
		}
	}
}
