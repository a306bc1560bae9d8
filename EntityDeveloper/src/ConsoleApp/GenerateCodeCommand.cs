/*
 * Implements the code generation verb. It resolves the model file, either given explicitly or as
 * the single model file found in the current directory, then loads the model and runs the
 * standalone generator. Progress, the generated file list and errors are printed through
 * ConsoleOutput. The static GenerateCode requires at least one enabled template.
 */
using EntityDeveloper.TemplateEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EntityDeveloper.ConsoleApp
{
    class GenerateCodeCommand : CommandBase
    {
        private GenerateCodeOptions _options;

        public GenerateCodeCommand(GenerateCodeOptions options)
        {
            _options = options;
        }

        protected override void ExecuteCore()
        {
            // Passing true means a missing or ambiguous model file throws instead of returning
            // null.
            var fileName = ResolveModelFile(_options.ModelFile, true);

            if (string.IsNullOrEmpty(fileName))
                return;

            var model = LoadModel(fileName);

            if (model != null)
                GenerateCodeCommand.GenerateCode(model);
        }

        public static void GenerateCode(ContextModel model)
        {
            // Fails before any generation when every template is disabled or the template list is
            // empty.
            if (!model.Settings.Templates.Any(x => x.Enabled))
                throw new EDApplicationException("No enabled templates are specified for current model.");

            ConsoleOutput.Write("Generator is running... ");
            try
            {
                StandaloneCodeGenerationService codeGenerationService = new StandaloneCodeGenerationService(model);
                codeGenerationService.Generate(true);
                ConsoleOutput.ConsoleStatus.WriteOk();
                ConsoleOutput.WriteLine("  Code generation finished successfully.");

                List<GeneratedFile> generatedFiles = codeGenerationService.Model.Settings.GeneratedFiles;
                // Zero files still use the plural form, printing "The list of 0 generated files:".
                if (generatedFiles.Count == 1)
                    ConsoleOutput.WriteLine("  The generated file:");
                else
                    ConsoleOutput.WriteLine(string.Format("  The list of {0} generated files:",
                        generatedFiles.Count));

                foreach (GeneratedFile gf in generatedFiles)
                {
                    ConsoleOutput.WriteLine("  " + codeGenerationService.GetFullFileName(gf));
                }
            }
            catch (Exception ex)
            {
                ConsoleOutput.ConsoleStatus.WriteErrorStatus();
                ConsoleOutput.WriteLine("Code generation failed.");
                // Walks to the innermost exception, so the reported message is the root cause
                // rather than a wrapper's message.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                // Thrown on, so Execute prints the cause and exits with -1.
                throw new EDApplicationException(ex.Message);
            }
        }
    }
}
