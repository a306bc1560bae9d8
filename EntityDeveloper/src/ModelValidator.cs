namespace EntityDeveloper
{
	/// <summary>
	/// Validation of a model while it is edited; a loaded model is not validated until resumed.
	/// </summary>
	class ModelValidator
	{
		public bool IsSuspended { get; private set; }

		public void Suspend()
		{
			IsSuspended = true;
		}
	}
}
