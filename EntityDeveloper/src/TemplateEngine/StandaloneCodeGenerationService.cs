/*
 * Generates C# source straight from the model by building strings. Generate rebuilds
 * Settings.GeneratedFiles from the enabled templates and, when asked, renders each one through
 * GenerateCode. GenerateCode emits the context class, calls AppendMethod for each routine, then
 * emits the entity classes. Identifier, Literal and TypeName turn model strings into escaped
 * identifiers, verbatim literals and type names. The output folder, file base name and namespace
 * come from Model.FileName, with the current directory and ContextClass as fallbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EntityDeveloper.Core.Metadata;
using Microsoft.CSharp;

namespace EntityDeveloper.TemplateEngine
{
	/// <summary>
	/// Writes, next to the model file, one C# file for each enabled template: the context class
	/// with an entity set per class and a method per routine, then the model's classes. The ORM
	/// decides only the context's base class and the entity set type.
	/// </summary>
	class StandaloneCodeGenerationService
	{
		/// <summary>
		/// Keyed by OrmDescription: first the context base class, then the entity-set type with {0}
		/// for the class name; other ORMs fall back to no base class and IQueryable.
		/// </summary>
		private static readonly Dictionary<string, string[]> contextTypes = new Dictionary<string, string[]>
		{
			{ "Entity Framework Core", new[] { "Microsoft.EntityFrameworkCore.DbContext", "Microsoft.EntityFrameworkCore.DbSet<{0}>" } },
			{ "Entity Framework", new[] { "System.Data.Objects.ObjectContext", "System.Data.Objects.ObjectSet<{0}>" } },
			{ "LINQ to SQL", new[] { "System.Data.Linq.DataContext", "System.Data.Linq.Table<{0}>" } },
			{ "Telerik Data Access", new[] { "Telerik.OpenAccess.OpenAccessContext", "System.Linq.IQueryable<{0}>" } }
		};

		private static readonly CSharpCodeProvider codeProvider = new CSharpCodeProvider();

		public StandaloneCodeGenerationService(ContextModel model)
		{
			Model = model;
		}

		public ContextModel Model { get; private set; }

		/// <summary>
		/// Lists a file for each enabled template in Settings.GeneratedFiles; writes them when
		/// saveFiles is true.
		/// </summary>
		public void Generate(bool saveFiles)
		{
			// Cleared first so that the list reflects only the templates enabled now.
			Model.Settings.GeneratedFiles.Clear();
			var baseName = Model.FileName != null ? Path.GetFileNameWithoutExtension(Model.FileName) : Model.ContextClass;
			foreach (var template in Model.Settings.Templates.Where(t => t.Enabled))
			{
				// For example, model file Sales.efml and template EF Core give Sales.EFCore.cs;
				// templates whose names map to the same text share one file, and the later one
				// overwrites it.
				var file = new GeneratedFile(template.Name, baseName + "." + NamesValidator.GetValidIdentifier(template.Name.Replace(" ", "")) + ".cs");
				if (saveFiles)
					File.WriteAllText(GetFullFileName(file), GenerateCode(template));
				// Listed even when saveFiles is false, so callers can learn the file names without
				// writing anything.
				Model.Settings.GeneratedFiles.Add(file);
			}
		}

		public string GetFullFileName(GeneratedFile file)
		{
			var folder = Model.FileName != null ? Path.GetDirectoryName(Path.GetFullPath(Model.FileName)) : Directory.GetCurrentDirectory();
			return Path.Combine(folder, file.FileName);
		}

		private string GenerateCode(ModelTemplate template)
		{
			string[] types;
			if (Model.Descriptor == null || !contextTypes.TryGetValue(Model.Descriptor.OrmDescription, out types))
				types = new[] { null, "System.Linq.IQueryable<{0}>" };
			// For example, file Sales Model.efml with no DefaultNamespace gives namespace
			// Sales_Model; with no file, the context class name is used.
			var ns = Model.DefaultNamespace ?? NamesValidator.GetValidIdentifier(Path.GetFileNameWithoutExtension(Model.FileName ?? Model.ContextClass));

			var sb = new StringBuilder();
			sb.AppendFormat("// Generated from {0} by the {1} template.", Path.GetFileName(Model.FileName), template.Name).AppendLine().AppendLine();
			sb.AppendLine("namespace " + ns).AppendLine("{");
			// For EF Core this gives public partial class DataContext :
			// Microsoft.EntityFrameworkCore.DbContext; without a base class the colon is left out.
			sb.AppendFormat("    public partial class {0}{1}", Identifier(Model.ContextClass), types[0] == null ? "" : " : " + types[0]).AppendLine().AppendLine("    {");
			foreach (var modelClass in Model.Classes)
				sb.AppendFormat("        public virtual {0} {1} {{ get; set; }}", string.Format(types[1], Identifier(modelClass.Name)), Identifier(modelClass.Name)).AppendLine();
			foreach (var method in Model.Methods)
				AppendMethod(sb, method);
			sb.AppendLine("    }");

			foreach (var modelClass in Model.Classes)
			{
				sb.AppendLine();
				// The Table attribute appears only when a table name is set, and Schema is added
				// only when a schema is set.
				if (!string.IsNullOrEmpty(modelClass.TableName))
					sb.AppendFormat("    [System.ComponentModel.DataAnnotations.Schema.Table({0}{1})]", Literal(modelClass.TableName),
						string.IsNullOrEmpty(modelClass.Schema) ? "" : ", Schema = " + Literal(modelClass.Schema)).AppendLine();
				sb.AppendFormat("    public partial class {0}", Identifier(modelClass.Name)).AppendLine().AppendLine("    {");
				foreach (var property in modelClass.Properties)
				{
					if (property.IsKey)
						sb.AppendLine("        [System.ComponentModel.DataAnnotations.Key]");
					if (!string.IsNullOrEmpty(property.ColumnName) && property.ColumnName != property.Name)
						sb.AppendFormat("        [System.ComponentModel.DataAnnotations.Schema.Column({0})]", Literal(property.ColumnName)).AppendLine();
					sb.AppendFormat("        public {0} {1} {{ get; set; }}", TypeName(property.Type, property.Nullable), Identifier(property.Name)).AppendLine();
				}
				sb.AppendLine("    }");
			}
			return sb.AppendLine("}").ToString();
		}

		/// <summary>
		/// A method that runs the routine over an open connection and returns its reader. IN and
		/// INOUT parameters are arguments; OUT parameters are added without a value.
		/// </summary>
		private static void AppendMethod(StringBuilder sb, ModelMethod method)
		{
			// Unnamed parameters get p0, p1 and so on by position; any direction other than
			// exactly OUT or INOUT, null included, becomes Input.
			var parameters = method.Parameters.Select((p, i) => new
			{
				Parameter = p,
				Argument = string.IsNullOrEmpty(p.Name) ? "p" + i : Identifier(p.Name),
				Direction = p.Direction == "OUT" ? "Output" : p.Direction == "INOUT" ? "InputOutput" : "Input"
			}).ToList();
			var routine = method.RoutineName ?? method.Name;
			sb.AppendLine();
			// Output parameters are left out of the signature, and the others are typed nullable
			// so that a null argument can be passed.
			sb.AppendFormat("        public System.Data.Common.DbDataReader {0}({1})", Identifier(method.Name),
				string.Join(", ", new[] { "System.Data.Common.DbConnection connection" }.Concat(parameters.Where(p => p.Direction != "Output")
					.Select(p => TypeName(p.Parameter.Type, true) + " " + p.Argument)))).AppendLine();
			sb.AppendLine("        {").AppendLine("            var command = connection.CreateCommand();");
			// Schema and routine are joined with a dot, unquoted, to form the command text.
			sb.AppendFormat("            command.CommandText = {0};", Literal(string.IsNullOrEmpty(method.Schema) ? routine : method.Schema + "." + routine)).AppendLine();
			sb.AppendLine("            command.CommandType = System.Data.CommandType.StoredProcedure;");
			foreach (var p in parameters)
			{
				sb.AppendLine("            {").AppendLine("                var parameter = command.CreateParameter();");
				if (!string.IsNullOrEmpty(p.Parameter.Name))
					sb.AppendFormat("                parameter.ParameterName = {0};", Literal(p.Parameter.Name)).AppendLine();
				sb.AppendFormat("                parameter.Direction = System.Data.ParameterDirection.{0};", p.Direction).AppendLine();
				if (p.Direction != "Output")
					sb.AppendFormat("                parameter.Value = (object){0} ?? System.DBNull.Value;", p.Argument).AppendLine();
				sb.AppendLine("                command.Parameters.Add(parameter);").AppendLine("            }");
			}
			sb.AppendLine("            return command.ExecuteReader();").AppendLine("        }");
		}

		private static string TypeName(string type, bool nullable)
		{
			if (string.IsNullOrEmpty(type))
				return "object";
			// Type.GetType resolves unqualified names only in the core library and this assembly;
			// System.Int32 becomes System.Int32?, while System.String or an unresolved name stays
			// as given.
			var runtimeType = Type.GetType(type);
			return nullable && runtimeType != null && runtimeType.IsValueType && !type.EndsWith("?") ? type + "?" : type;
		}

		private static string Identifier(string name)
		{
			// For example, class becomes @class and 2nd item becomes _2nd_item.
			return codeProvider.CreateEscapedIdentifier(NamesValidator.GetValidIdentifier(name));
		}

		private static string Literal(string value)
		{
			// A verbatim literal with quotes doubled: He said "hi" becomes @"He said ""hi""".
			return "@\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
