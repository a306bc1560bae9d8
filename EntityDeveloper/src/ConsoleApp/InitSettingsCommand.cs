/*
 * Implements the settings-initialization verb, which writes a new .edps model settings file. The
 * ORM is detected from the requested template names, and this happens before any file handling, so
 * bad template names fail before any prompt. The command then picks the target file name, asking
 * before it overwrites unless Force is set, or choosing the first free name Model.edps,
 * Model1.edps and so on. Next it adds the matching predefined templates to a fresh context model,
 * saves its settings and can open the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Globalization;
using EntityDeveloper.Serialization;
using EntityDeveloper.Core.Metadata;
using System.Data;

namespace EntityDeveloper.ConsoleApp
{
    class InitSettingsCommand : CommandBase
    {
        private InitSettingsOptions _options;

        public InitSettingsCommand(InitSettingsOptions options)
        {
            _options = options;
        }

        protected override void ExecuteCore()
        {
            var allOrms = EdConfiguration.GetOrmProviders();
            // Binds to this class's ParseTemplateList, which hides the base one and returns a
            // descriptor rather than names.
            var modelDescriptor = ParseTemplateList(_options.Templates);            

            string fileName = _options.SettingsFile;
            if (!string.IsNullOrEmpty(fileName))
            {
                // The extension comparison ignores case, so "a.EDPS" is kept. Any other name is
                // changed: "a.txt" becomes "a.edps", and "a" becomes "a.edps".
                if (Path.GetExtension(fileName).ToLowerInvariant() != ".edps")
                {
                    fileName = Path.ChangeExtension(fileName, "edps");
                }

                if (File.Exists(fileName))
                {
                    if (_options.Force)
                    {
                        ConsoleOutput.Write($"The file '{fileName}' already exists. The file will be overwritten.");
                    }
                    else
                    {
                        // Repeats until a yes or no answer, compared after trimming and
                        // upper-casing. N or NO, or the end of input, returns without writing
                        // anything.
                        while (true)
                        {
                            ConsoleOutput.Write($"The file '{fileName}' already exists. Overwrite file? (Yes/No):");

                            string answer = Console.ReadLine();
                            if (answer == null)
                                return;
                            answer = answer.Trim().ToUpperInvariant();
                            if (answer == "N" || answer == "NO")
                                return;
                            if (answer == "Y" || answer == "YES")
                                break;
                        }
                    }
                }
            }

            // No settings file given: starting from "Model.edps", it tries "Model1.edps",
            // "Model2.edps" and so on until a name is free. It returns without writing if the
            // counter reaches int.MaxValue.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Model.edps";
                int i = 1;
                while (File.Exists(fileName))
                {
                    fileName = string.Format("Model{0}.edps", i.ToString(CultureInfo.InvariantCulture));
                    i++;
                    if (i == int.MaxValue)
                        return;
                }
            }

            var model = modelDescriptor.CreateContextModel();

            // The base method is called explicitly here to get the split template names for
            // ApplyTemplates.
            ApplyTemplates(model, modelDescriptor, CommandBase.ParseTemplateList(_options.Templates));

            SaveModelSettings(model, fileName);

            if (_options.Open)
                OpenFile(fileName);
        }

        /// <summary>
        /// Keeps the predefined templates whose names exactly match a requested name. If the number
        /// found differs from the number of distinct requested names, every unmatched name is
        /// reported. For example, ["A","A","Zz"] gives 2 distinct names, finds only A and throws
        /// for 'Zz'. Several names are joined into 'X','Y'. Each template found is added to the
        /// model's settings with its display name and description.
        /// </summary>
        public static void ApplyTemplates(ContextModel model, ModelDescriptor modelDescriptor, IEnumerable<string> templateNames)
        {
            var predefinedTemplates = modelDescriptor.GetPredefinedTemplates();
            var templates = predefinedTemplates.Where(pt => templateNames.Any(tn => tn == pt.Name)).ToList();

            if (templates.Count != templateNames.Distinct().Count())
            {
                var invalidTemplates = templateNames.Where(tn => !templates.Any(t => t.Name == tn)).ToList();
                if (invalidTemplates.Count == 1)
                    throw new EDApplicationException(string.Format("Specified template '{0}' not found.", invalidTemplates[0]));
                else
                    throw new EDApplicationException(string.Format("Specified templates '{0}' not found.", string.Join("','", invalidTemplates)));
            }

            foreach (var pt in templates)
            {
                var modelTemplate = new ModelTemplate(pt.DisplayName, pt.Name, model)
                {
                    Description = pt.Description
                };
                model.Settings.AddTemplate(modelTemplate);
            }
        }

        /// <summary>
        /// Picks the ORM descriptor from name prefixes, checking in a fixed order where the first
        /// branch that matches any name wins. For example, a list with an "EF Core ..." name and an
        /// "Entity ..." name gives the EF Core descriptor. When nothing matches, the error's
        /// HelpLink holds each provider's template names, and Execute prints it after the message.
        /// </summary>
        public static new ModelDescriptor ParseTemplateList(IEnumerable<string> templateNames)
        {
            templateNames = CommandBase.ParseTemplateList(templateNames);

            ModelDescriptor modelDescriptor = null;

            if (templateNames.Any(x => x.StartsWith("EF Core")))
                modelDescriptor = EdConfiguration.GetEFCoreDescriptor();
            else if (templateNames.Any(x => x.StartsWith("Entity")))
                modelDescriptor = EdConfiguration.GetEntityFrameworkDescriptor();
            else if (templateNames.Any(x => x.StartsWith("NHibernate")))
                modelDescriptor = EdConfiguration.GetHibernateDescriptor();
            else if (templateNames.Any(x => x.StartsWith("LinqConnect")))
                modelDescriptor = EdConfiguration.GetLinqConnectDescriptor();
            else if (templateNames.Any(x => x.StartsWith("LINQ to SQL")))
                modelDescriptor = EdConfiguration.GetMsLinqDescriptor();
            else if (templateNames.Any(x => x.StartsWith("Telerik Data Access")))
                modelDescriptor = EdConfiguration.GetDataAccessDescriptor();
            else if (templateNames.Any(x => x.EndsWith("MappedEntity")))
                modelDescriptor = EdConfiguration.GetEntityDacDescriptor();
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Available templates:").AppendLine();

                foreach (var md in EdConfiguration.GetOrmProviders())
                {
                    sb.AppendFormat("{0}: \"", md.OrmDescription);
                    sb.Append(string.Join("\", \"", md.GetPredefinedTemplates().Select(x => x.Name).ToArray()));
                    sb.AppendLine("\"").AppendLine();
                }

                throw new EDApplicationException("Cannot detect ORM by specified template(s).")
                {
                    HelpLink = sb.ToString()
                };
            }

            CheckTrialStatus(modelDescriptor);

            return modelDescriptor;
        }

        /// <summary>
        /// On success it prints the absolute path of the saved file. On failure it prints the error
        /// marker and rethrows, so Execute reports the error and exits.
        /// </summary>
        private void SaveModelSettings(ContextModel model, string fileName)
        {
            ConsoleOutput.Write("Model settings saving... ");
            try
            {
                var modelSerializer = Services.GetModelSerializer(model);
                modelSerializer.SaveModelSettings(fileName);
                ConsoleOutput.ConsoleStatus.WriteOk();
                fileName = new FileInfo(fileName).FullName;
                ConsoleOutput.WriteLine($"  The model settings file '{fileName}' successfully created.");
            }
            catch
            {
                ConsoleOutput.ConsoleStatus.WriteErrorStatus();
                throw;
            }
        }
    }
}
