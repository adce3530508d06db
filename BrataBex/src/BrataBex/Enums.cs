namespace BrataBex
{
	public enum ServiceStatus : int
	{
		Inactive = 0,
		Active = 1
	}

	public enum ServiceMode : int
	{
		Unknown = 0,
		Ready = 1,
		Mandatory = 2
	}

	/// <summary>
	/// Values are explicit; renumbering changes any stage already cast to int.
	/// </summary>
	public enum WorkerStage : int
	{
		Idle = 0,
		Starting = 1,
		Running = 2,
		Stopping = 3,
		Stopped = 4,
		Failed = 5,
		NoError = 6,
		NameError = 7,
		Refused = 8,
		NotImplemented = 9,
		Answered = 10,
		NotFound = 11,
		Forward = 12
	}
}
