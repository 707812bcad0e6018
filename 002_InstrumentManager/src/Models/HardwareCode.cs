namespace InstrumentManager.Models
{
	/// <summary>
	/// Class representing an Hardware Code.
	/// </summary>
	public sealed class HardwareCode
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="code"></param>
		/// <param name="model"></param>
		/// <param name="fieldbus"></param>
		public HardwareCode( int code, string model, int? fieldbus = 0 )
		{
			// When Fieldbus is omitted it defaults to 0, not null; it is only null if passed
			// explicitly. The parameterless constructor leaves it null.
			Code     = code;
			Model    = model;
			Fieldbus = fieldbus;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public HardwareCode()
		{
		}

		/// <summary>
		/// Code.
		/// </summary>
		public int Code { get; set; }

		/// <summary>
		/// Model.
		/// </summary>
		public string Model { get; set; }

		/// <summary>
		/// Fieldbus.
		/// </summary>
		public int? Fieldbus { get; set; }
	}
}
