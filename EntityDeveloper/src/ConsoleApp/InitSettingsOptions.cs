/*
 * Options of the Init-Settings verb, filled by the CommandLine parser when that verb is given: the
 * templates for a new settings file, the file's name, and two switches.
 */
using System.Collections.Generic;
using CommandLine;

namespace EntityDeveloper.ConsoleApp
{
    [Verb("Init-Settings", HelpText = "Create model settings (.edps) file with the specified templates.")]
    class InitSettingsOptions
    {
        /// <summary>
        /// The ORM is detected from these names; see InitSettingsCommand.ParseTemplateList.
        /// </summary>
        [Option("Templates", Required = true, HelpText = "One template name or comma-separated list of template names.")]
        public IEnumerable<string> Templates { get; set; }

        [Option("SettingsFile", Required = false, HelpText = "Model settings (.edps) file name. If this parameter is omitted, the first free name of Model.edps, Model1.edps... is used.")]
        public string SettingsFile { get; set; }

        /// <summary>
        /// Bool options are switches: naming the option on the command line sets it to true, and
        /// leaving it out keeps false.
        /// </summary>
        [Option("Force", Required = false, HelpText = "Overwrite existing settings file.")]
        public bool Force { get; set; }

        [Option("Open", Required = false, HelpText = "Open the created settings file.")]
        public bool Open { get; set; }
    }
}
