/*
 * Entry point: parses a verb and its options, runs the matching command and returns the exit code.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using CommandLine;

namespace EntityDeveloper.ConsoleApp
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Subscribed before any type of another assembly is loaded by Run.
            AssemblyResolver.Subcribe(Assembly.GetExecutingAssembly());
            return Run(args);
        }

        /// <summary>
        /// NoInlining keeps Run's body out of Main's JIT compilation, so the CommandLine and
        /// command types it names are loaded only after the subscription.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static int Run(string[] args)
        {
            // Help or version requests exit with 0 and other parse errors with 1; a command whose
            // Execute returns exits with 0.
            return Parser.Default.ParseArguments<InitSettingsOptions, GenerateCodeOptions, CreateModelOptions>(args).MapResult(
                (InitSettingsOptions o) => Execute(new InitSettingsCommand(o)),
                (GenerateCodeOptions o) => Execute(new GenerateCodeCommand(o)),
                (CreateModelOptions o) => Execute(new CreateModelCommand(o)),
                errors => errors.IsHelp() || errors.IsVersion() ? 0 : 1);
        }

        static int Execute(CommandBase command)
        {
            command.Execute();
            return 0;
        }
    }
}
