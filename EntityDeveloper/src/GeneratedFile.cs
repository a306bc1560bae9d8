namespace EntityDeveloper
{
	/// <summary>
	/// A file that a template wrote; FileName is relative to the model file's folder.
	/// </summary>
	class GeneratedFile
	{
		public GeneratedFile(string templateName, string fileName)
		{
			TemplateName = templateName;
			FileName = fileName;
		}

		public string TemplateName { get; private set; }

		public string FileName { get; private set; }
	}
}
