/*
 * Describes the Create-Model verb for the CommandLine parser library. Each property is bound to a
 * long option of the same name, such as --ModelFile, and no option is required. Bool properties
 * are switches that become true when present. The IEnumerable<string> options accept several
 * values, and their help text also allows a single comma-separated value.
 */
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using EntityDeveloper.Serialization;

namespace EntityDeveloper.ConsoleApp
{
    /// <summary>
    /// The verb name is the word typed after the executable to select this option set.
    /// </summary>
    [Verb("Create-Model", HelpText = "Create model from database.")]
    class CreateModelOptions
    {
        [Option("ModelFile", Required = false, HelpText = "Model file name.")]
        public string ModelFile { get; set; }

        [Option("Force", Required = false, HelpText = "Overwrite existing model file.")]
        public bool Force { get; set; }

        [Option("ContextClass", Required = false, HelpText = "Context class name.")]
        public string ContextClass { get; set; }

        /// <summary>
        /// The help text names Init-Settings as the command that creates an .edps file.
        /// </summary>
        [Option("SettingsFile", Required = false, HelpText = "Model settings (.edps) file name. Your can specify Provider name, Connection string, Templates and many other options in edps file. Edps file can be created by Init-Settings command.")]
        public string SettingsFile { get; set; }

        [Option("Templates", Required = false, HelpText = "One template name or comma-separated list of template names.")]
        public IEnumerable<string> Templates { get; set; }

        [Option("Provider", Required = false, HelpText = "Provider invariant name.")]
        public string Provider { get; set; }

        [Option("Connection", Required = false, HelpText = "Connection string.")]
        public string Connection { get; set; }

        /// <summary>
        /// Per the help text, when Schemas, Tables, Views, Procedures or Functions is omitted,
        /// every object of that kind is included.
        /// </summary>
        [Option("Schemas", Required = false, HelpText = "One schema name or comma-separated list of schema names. If this parameter is omitted, all schemas are included.")]
        public IEnumerable<string> Schemas { get; set; }

        [Option("Tables", Required = false, HelpText = "One table name or comma-separated list of table names. If this parameter is omitted, all tables are included.")]
        public IEnumerable<string> Tables { get; set; }

        [Option("Views", Required = false, HelpText = "One view name or comma-separated list of view names. If this parameter is omitted, all views are included.")]
        public IEnumerable<string> Views { get; set; }

        [Option("Procedures", Required = false, HelpText = "One stored procedure name or comma-separated list of  names. If this parameter is omitted, all procedures are included.")]
        public IEnumerable<string> Procedures { get; set; }

        [Option("Functions", Required = false, HelpText = "One user-defined function name or comma-separated list of function names. If this parameter is omitted, all functions are included.")]
        public IEnumerable<string> Functions { get; set; }

        /// <summary>
        /// Lists the procedures or functions that may be executed to read their result-set
        /// metadata. The help text warns this can damage the database, and nothing is executed when
        /// the option is omitted.
        /// </summary>
        [Option("Execute", Required = false, HelpText = "In order to obtain metadata of procedure or function result set it is necessary to execute the procedure or function, which may cause database damage. If this parameter is omitted, no procedures or functions are executed.")]
        public IEnumerable<string> Execute { get; set; }

        [Option("Verbose", Required = false, HelpText = "Displays detailed information about actions performed by the command.")]
        public bool Verbose { get; set; }
    }
}
