namespace Devart.Shell.ServiceManager
{
	/// <summary>
	/// The host's output pane: shown and focused while packages install, then left shown.
	/// </summary>
	class Output
	{
		public static readonly Output Window = new Output();

		public bool Visible { get; private set; }

		public bool Active { get; private set; }

		public void Activate()
		{
			Visible = Active = true;
		}

		public void ShowNoActivate()
		{
			Visible = true;
			Active = false;
		}
	}
}
