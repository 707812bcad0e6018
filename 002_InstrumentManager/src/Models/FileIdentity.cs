using System;


namespace InstrumentManager.Models
{
	/// <summary>
	/// Plain holder for the identity stored with a saved file. Unset properties stay null or 0.
	/// </summary>
	public class FileIdentity
	{
		/// <summary>
		/// Instrument name
		/// </summary>
		public string InstrumentName { set; get; }
		
		/// <summary>
		/// Firmware version
		/// </summary>
		public Version FirmwareVersion { set; get; }

		/// <summary>
		/// HW Code
		/// </summary>
		public int HwCode { set; get; }

		/// <summary>
		/// Instrument program
		/// </summary>
		public int Program { set; get; }

		/// <summary>
		/// Legal
		/// </summary>
		public string Legal { set; get; }
	}
}
