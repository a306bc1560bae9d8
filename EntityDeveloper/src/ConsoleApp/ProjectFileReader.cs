/*
 * Reads a project XML file in one forward pass and takes the provider name and connection string
 * from Connection elements and template names from Template elements below the root. RootElement
 * comes from the serializer base class. Callers read the results from the three properties after
 * calling LoadFromFile.
 */
using System.Collections.Generic;
using System.Xml;

namespace EntityDeveloper.ConsoleApp
{
	internal class ProjectFileReader : EntityDeveloper.Serialization.ModelSerializerBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ProjectFileReader()
		{
			// Creating the list here keeps TemplateNames non-null even when loading is skipped.
			TemplateNames = new List<string>();
		}

		public void LoadFromFile(string fileName)
		{

			// A missing or empty path returns without an error and leaves the properties
			// unchanged.
			if (fileName == null || fileName == string.Empty || !System.IO.File.Exists(fileName))
				return;

			XmlTextReader reader = new XmlTextReader(fileName);
			// With no resolver, external resources such as DTDs are not fetched.
			reader.XmlResolver = null;
			try
			{
				if (reader != null)
				{
					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								if (reader.LocalName == RootElement)
								{
									// The inner loop reads to the end of the document, so matching
									// elements at any depth under the root are picked up, and a
									// later Connection overwrites an earlier one.
									while (reader.Read())
									{
										switch (reader.NodeType)
										{
											case XmlNodeType.Element:
												if (reader.LocalName == "Connection")
												{
													this.ProviderName = reader.GetAttribute("Provider");
													ConnectionString = reader.GetAttribute("ConnectionString");
												}
												else
													if (reader.LocalName == "Template")
													{
														// PredefinedTemplateName takes precedence over Name,
														// a template with both empty is skipped, and
														// duplicate names are all added.
														string templateName = reader.GetAttribute("PredefinedTemplateName");
														if (!string.IsNullOrEmpty(templateName))
															this.TemplateNames.Add(templateName);
														else
														{
															templateName = reader.GetAttribute("Name");
															if (!string.IsNullOrEmpty(templateName))
																this.TemplateNames.Add(templateName);
														}
													}
												break;
											case XmlNodeType.EndElement:
												break;
										}
									}
								}
								break;
							case XmlNodeType.EndElement:
								if (reader.LocalName == RootElement)
								{
									reader.Close();
									return;
								}
								break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any read or parse error is rethrown with the file name, carrying over only the
				// original message.
				throw new EDApplicationException(string.Format("Settings file '{0}' cannot be read: {1}", fileName, ex.Message));
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		public string ProviderName { get; private set; }

		public string ConnectionString { get; private set; }

		public List<string> TemplateNames { get; private set; }

	}
}
