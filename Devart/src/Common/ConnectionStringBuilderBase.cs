/*
 * Connection string builder base that writes typed values through the keyword indexer. It keeps
 * the initialization and run-once commands both in the builder and in fields.
 */
using System.Data.Common;

namespace Devart.Common
{
	internal class ConnectionStringBuilderBase : DbConnectionStringBuilder
	{
		protected string initializationCommand;

		protected string runOnceCommand = "";

		protected void SetValue(string keyword, int value)
		{
			base[keyword] = value;
		}

		protected void SetValue(string keyword, bool value)
		{
			base[keyword] = value;
		}

		protected void SetValue(string keyword, string value)
		{
			base[keyword] = value;
		}

		protected void ResetPropertyDescriptors()
		{
			// Assigns the property its own value, so the base class's setter runs without changing
			// the text.
			BrowsableConnectionString = BrowsableConnectionString;
		}

		/// <summary>
		/// Reads the field only, so it reflects values set through SetInitializationCommand, not
		/// values parsed into the builder by other means.
		/// </summary>
		protected string GetInitializationCommand()
		{
			return initializationCommand;
		}

		protected string GetRunOnceCommand()
		{
			return runOnceCommand;
		}

		protected void SetInitializationCommand(string command)
		{
			SetValue("Initialization Command", command);
			initializationCommand = command;
		}

		protected void SetRunOnceCommand(string command)
		{
			SetValue("Run Once Command", command);
			runOnceCommand = command;
		}

		public virtual bool EquivalentTo(ConnectionStringBuilderBase connectionStringBuilder, bool loginOnly)
		{
			// Ignores loginOnly here and falls back to the base comparison of keywords and values.
			return EquivalentTo(connectionStringBuilder);
		}
	}
}
