/*
 * Maps a ContextModel to and from XML with LINQ to XML. Load reads a file into the bound model and
 * appends templates, classes and methods to whatever its lists hold. Save writes the whole model,
 * while SaveModelSettings writes only the connection and templates; both build on
 * CreateSettingsElement. Items are mapped attribute by attribute through ModelSerializerBase, so
 * the stored attributes follow each type's public settable members. Load, and any Save that
 * succeeds, set the model's FileName, which code generation uses for naming and placing its files.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EntityDeveloper.Core.Metadata;

namespace EntityDeveloper.Serialization
{
	/// <summary>
	/// Reads and writes a model's files. The settings file (.edps) holds the connection and the
	/// templates, as ProjectFileReader reads them; the model file adds the model's settings,
	/// context class, namespace, classes with their properties and methods with their parameters.
	/// </summary>
	class ModelSerializer : ModelSerializerBase
	{
		private readonly ContextModel model;

		public ModelSerializer(ContextModel model)
		{
			this.model = model;
		}

		public void Load(string fileName)
		{
			var root = XDocument.Load(fileName).Root;
			if (root.Name != RootElement)
				throw new InvalidDataException(string.Format("The root element of '{0}' is not {1}.", fileName, RootElement));

			var connection = root.Element("Connection");
			if (connection != null)
			{
				// Empty attributes become null, which undoes the empty strings
				// CreateSettingsElement writes for a null provider or connection string.
				model.ProviderName = NullIfEmpty((string)connection.Attribute("Provider"));
				model.ConnectionString = NullIfEmpty((string)connection.Attribute("ConnectionString"));
			}

			foreach (var element in root.Elements("Template"))
			{
				// Name holds the display name and PredefinedTemplateName the template name; for
				// example, Name="My EF" with PredefinedTemplateName="EF Core" gives DisplayName My
				// EF and Name EF Core, and a lone Name fills both.
				var name = (string)element.Attribute("PredefinedTemplateName") ?? (string)element.Attribute("Name");
				// A missing Enabled attribute means enabled; a value that is not an XML boolean
				// makes the cast throw.
				model.Settings.AddTemplate(new ModelTemplate((string)element.Attribute("Name") ?? name, name, model)
				{
					Description = (string)element.Attribute("Description"),
					Enabled = (bool?)element.Attribute("Enabled") ?? true
				});
			}

			var settings = root.Element("Settings");
			if (settings != null)
				FromElement(settings, model.Settings);

			var modelElement = root.Element("Model");
			if (modelElement != null)
			{
				model.ContextClass = (string)modelElement.Attribute("ContextClass") ?? model.ContextClass;
				model.DefaultNamespace = (string)modelElement.Attribute("Namespace");
				foreach (var element in modelElement.Elements("Class"))
				{
					var modelClass = FromElement(element, new ModelClass());
					modelClass.Properties.AddRange(element.Elements("Property").Select(e => FromElement(e, new ModelProperty())));
					model.Classes.Add(modelClass);
				}
				foreach (var element in modelElement.Elements("Method"))
				{
					var method = FromElement(element, new ModelMethod());
					method.Parameters.AddRange(element.Elements("Parameter").Select(e => FromElement(e, new ModelParameter())));
					method.ResultColumns.AddRange(element.Elements("ResultColumn").Select(e => FromElement(e, new ModelProperty())));
					model.Methods.Add(method);
				}
			}

			// Set only after parsing succeeds, so a Load that throws leaves FileName as it was.
			model.FileName = Path.GetFullPath(fileName);
		}

		public void SaveModelSettings(string fileName)
		{
			Write(fileName, CreateSettingsElement());
		}

		public void Save(string fileName)
		{
			var root = CreateSettingsElement();
			// The Settings element omits values that equal those of a new settings object of the
			// same type, and a null namespace adds no attribute because XElement ignores null
			// content.
			root.Add(ToElement("Settings", model.Settings),
				new XElement("Model",
					new XAttribute("ContextClass", model.ContextClass),
					model.DefaultNamespace == null ? null : new XAttribute("Namespace", model.DefaultNamespace),
					model.Classes.Select(c => AddItems(ToElement("Class", c), c.Properties.Select(p => ToElement("Property", p)))),
					model.Methods.Select(m => AddItems(ToElement("Method", m),
						m.Parameters.Select(p => ToElement("Parameter", p)).Concat(m.ResultColumns.Select(p => ToElement("ResultColumn", p)))))));
			Write(fileName, root);
			model.FileName = Path.GetFullPath(fileName);
		}

		private XElement CreateSettingsElement()
		{
			return new XElement(RootElement,
				new XElement("Connection", new XAttribute("Provider", model.ProviderName ?? ""), new XAttribute("ConnectionString", model.ConnectionString ?? "")),
				model.Settings.Templates.Select(t => new XElement("Template",
					new XAttribute("Name", t.DisplayName ?? t.Name),
					new XAttribute("PredefinedTemplateName", t.Name),
					t.Description == null ? null : new XAttribute("Description", t.Description),
					new XAttribute("Enabled", t.Enabled))));
		}

		/// <summary>
		/// Items is typed object so that XElement.Add adds each element of a sequence one by one.
		/// </summary>
		private static XElement AddItems(XElement element, object items)
		{
			element.Add(items);
			return element;
		}

		private static void Write(string fileName, XElement root)
		{
			new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(fileName);
		}

		private static string NullIfEmpty(string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}
	}
}
