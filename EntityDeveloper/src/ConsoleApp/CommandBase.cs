/*
 * Base for console commands: Execute runs a subclass's ExecuteCore and turns any exception into a
 * red error message and process exit code -1. The static helpers are meant to be used inside
 * ExecuteCore. ResolveModelFile finds a model file path. LoadModel picks an ORM descriptor by file
 * extension and deserializes the model. ParseTemplateList splits comma-separated option values,
 * and OpenFile opens a file through the shell. Failures are raised as EDApplicationException so
 * that Execute prints only their message, plus HelpLink when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using EntityDeveloper.Serialization;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;

namespace EntityDeveloper.ConsoleApp
{
    abstract class CommandBase
    {
        /// <summary>
        /// Prints a blank line, then runs ExecuteCore. Both catch blocks end in
        /// Environment.Exit(-1), so a failed command ends the process and no exception reaches the
        /// caller.
        /// </summary>
        public void Execute()
        {
            ConsoleOutput.WriteBlankLine();
            try
            {
                ExecuteCore();
            }
            catch (EDApplicationException ex)
            {
                ConsoleOutput.WriteError(ex.Message);
                if (!string.IsNullOrEmpty(ex.HelpLink))
                {
                    ConsoleOutput.WriteBlankLine();
                    ConsoleOutput.WriteLine(ex.HelpLink);
                }

                Environment.Exit(-1);
            }
            catch (Exception ex)
            {
                // Exceptions other than EDApplicationException also show their type name, for
                // example "IOException: ...".
                ConsoleOutput.WriteError(string.Format("{0}: {1}", ex.GetType().Name, ex.Message));
                Environment.Exit(-1);
            }
        }

        protected abstract void ExecuteCore();

        /// <summary>
        /// With a non-empty modelFile, the file's extension must be known to some ORM provider and
        /// the file must exist; its full path is returned. Otherwise the current directory is
        /// scanned. With searchForFile true, exactly one match is required and returned. With it
        /// false, the caller needs an empty directory: zero matches returns null, and one or more
        /// matches throw.
        /// </summary>
        protected static string ResolveModelFile(string modelFile, bool searchForFile)
        {
            var allModelExtensions = EdConfiguration.GetOrmProviders().SelectMany(x => x.FileExtensions).ToList();
            if (!string.IsNullOrEmpty(modelFile))
            {
                // EndsWith is used with its default comparison, which is case-sensitive, so a
                // differently cased extension is rejected here.
                if (!allModelExtensions.Any(x => modelFile.EndsWith(x)))
                    throw new EDApplicationException(string.Format("File '{0}' is not supported and cannot be loaded.", modelFile));

                if (!File.Exists(modelFile))
                    throw new EDApplicationException(string.Format("File '{0}' does not exist.", modelFile));

                FileInfo fileInfo = new FileInfo(modelFile);
                // Turns a relative argument into an absolute path before it is printed and
                // returned.
                modelFile = fileInfo.FullName;

                ConsoleOutput.WriteLine(string.Format("Using model file '{0}'.", modelFile));
                return modelFile;
            }

            ConsoleOutput.Write("Searching for model file in current directory... ");
            // Only the top-level current directory is scanned, not subdirectories.
            var files = Directory.GetFiles(Directory.GetCurrentDirectory()).Where(x => allModelExtensions.Any(y => x.EndsWith(y))).ToList();

            if (searchForFile)
            {
                if (files.Count == 1)
                {
                    ConsoleOutput.ConsoleStatus.WriteOk();
                }
                else
                {
                    ConsoleOutput.ConsoleStatus.WriteErrorStatus();

                    if (files.Count == 0)
                            throw new EDApplicationException("No model file in current directory.");
                    else if (files.Count > 1)
                        throw new EDApplicationException("Multiple model files in current directory.");
                }
            }
            else
            {
                if (files.Count == 0)
                {
                    ConsoleOutput.ConsoleStatus.WriteOk();
                    ConsoleOutput.WriteLine("No model file in current directory.");
                    return null;
                }

                ConsoleOutput.ConsoleStatus.WriteErrorStatus();

                if (files.Count == 1)
                    throw new EDApplicationException(string.Format(
                        "Model file '{0} found in current directory.", files[0]));
                else if (files.Count > 1)
                    throw new EDApplicationException("Multiple model files in current directory.");
            }

            // Reached only when searchForFile is true and exactly one file matched, because every
            // other path either returns or throws.
            modelFile = files[0];
            ConsoleOutput.WriteLine(string.Format("  '{0}' file found.", modelFile));
            return modelFile;
        }

        /// <summary>
        /// The first provider whose extensions match the file name supplies the descriptor.
        /// CheckTrialStatus may end the process before anything is loaded. After a successful load,
        /// the model's validator is suspended and usage statistics may be sent.
        /// </summary>
        protected ContextModel LoadModel(string modelFile)
        {
            ConsoleOutput.Write("Model is loading... ");

            var modelDescriptor = EdConfiguration.GetOrmProviders().FirstOrDefault(x => x.FileExtensions.Any(y => modelFile.EndsWith(y)));

            if (modelDescriptor == null)
                throw new EDApplicationException(string.Format("Cannot detect active model descriptor for model file '{0}'.", modelFile));

            CheckTrialStatus(modelDescriptor);

            var contextModel = modelDescriptor.CreateContextModel();
            ModelSerializer serializer = Services.GetModelSerializer(contextModel);
            try
            {
                serializer.Load(modelFile);
                ConsoleOutput.ConsoleStatus.WriteOk();
                ConsoleOutput.WriteLine(string.Format("  Model loaded successfully from file '{0}'.", modelFile));
            }
            catch
            {
                ConsoleOutput.ConsoleStatus.WriteErrorStatus();
                ConsoleOutput.WriteError(string.Format("Deserialization failed for model file '{0}'.", modelFile));
                // Rethrown after printing, so Execute reports the exception again and exits with
                // -1.
                throw;
            }

            contextModel.Validator.Suspend();

            // The cast assumes the option value is a bool.
            if ((bool)Devart.Shell.ServiceManager.Options.GetValue("GeneralOptions", "AutomaticallySendUsageStatistics"))
                UsageStatisticsHelper.SendOpenModelEvent(contextModel);

            return contextModel;
        }

        /// <summary>
        /// Removes trailing commas from each value. A single value is then split on commas, and
        /// empty pieces are dropped. For example, ["A,B,"] becomes "A,B" and then ["A","B"].
        /// ["A,","B"] has two values, so it is not split and gives ["A","B"]. Spaces are kept, so
        /// "A, B" gives "A" and " B". The result is a deferred LINQ query.
        /// </summary>
        protected static IEnumerable<string> ParseTemplateList(IEnumerable<string> values)
        {
            values = values.Select(x => x.TrimEnd(','));
            if (values.Count() == 1)
                values = values.First().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            return values;
        }

        /// <summary>
        /// Returns when the descriptor has no OrmEvalInfo or when LaysenseStatus is 0. Otherwise it
        /// exits the process with -1 if the low 16 bits of the status are all zero.
        /// </summary>
        protected static void CheckTrialStatus(ModelDescriptor modelDescriptor)
        {
            var usageInfo = modelDescriptor.OrmEvalInfo;
            if (usageInfo == null)
                return;

            int status = usageInfo.LaysenseStatus;
            if (status == 0)
                return;

            if ((status & 65535) == 0)
            {
                ConsoleOutput.WriteError(modelDescriptor.OrmEvalInfo.OrmSuffix + " trial is finished.");
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Uses shell execution and prefers the "open" verb, then "openas", and otherwise the
        /// default action. If starting fails with Win32Exception, it passes the file name to
        /// notepad. If that also fails, the first error's message is thrown as an
        /// EDApplicationException.
        /// </summary>
        protected static void OpenFile(string fileName)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName);
            info.UseShellExecute = true;
            string verb = info.Verbs.FirstOrDefault(x => string.Equals(x, "open", StringComparison.InvariantCultureIgnoreCase));
            if (!string.IsNullOrEmpty(verb))
            {
                info.Verb = verb;
            }
            else
            {
                verb = info.Verbs.FirstOrDefault(x => string.Equals(x, "openas", StringComparison.InvariantCultureIgnoreCase));
                if (!string.IsNullOrEmpty(verb))
                {
                    info.Verb = verb;
                }
            }

            try
            {
                Process.Start(info);
            }
            catch (Win32Exception ex)
            {
                info = new ProcessStartInfo("notepad", fileName);
                try
                {
                    Process.Start(info);
                }
                catch
                {
                    throw new EDApplicationException(ex.Message);
                }
            }
        }
    }
}
