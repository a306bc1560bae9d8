/*
 * Results returned by ErrorReporter.Authenticate; Success is the zero default.
 */
namespace Devart.Security.Ssh
{
	internal enum AuthResult
	{
		Success,
		Failure,
		PromptsAnswered
	}
}
