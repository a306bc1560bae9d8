/*
 * Options of the Generate-Code verb, filled by the CommandLine parser; the only option names the
 * model file.
 */
using CommandLine;

namespace EntityDeveloper.ConsoleApp
{
    [Verb("Generate-Code", HelpText = "Generate code for model.")]
    class GenerateCodeOptions
    {
        [Option("ModelFile", Required = false, HelpText = "Model file name. If this parameter is omitted, the one model file in current directory is used.")]
        public string ModelFile { get; set; }
    }
}
