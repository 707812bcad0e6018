/*
 * Describes one downloadable file: name, URL, version, change log, size and bytes received. Entry
 * drops a fixed marker from firmware names, and Extension reads the extension from Url.
 */
using Serilog;
using System;
using System.IO;
using System.Runtime.CompilerServices;


namespace InstrumentManager.Models
{
	public sealed class FileDetails
	{
		private string entry;

		public string Entry
		{
			get
			{
				// The marker is removed each time Entry is read, so setting IsFirmware after Entry
				// still changes what Entry returns.
				if (IsFirmware && entry.Contains(Module.rg<string>(-1103715360)))
				{
					return entry.Replace(Module.rg<string>(-1103715360), "");				
				}
				else
				{
					return entry;
				}
			}
			set => entry = value;
		}

		public string Url { get; set; }

		public string Extension 
		{
			get
			{
				string result = null;
				var    temp   = string.Empty;

				try
				{
					temp = Path.GetExtension( Url );
				}
				catch ( Exception e )
				{
					Log.ForContext<FileDetails>().Error( e, e.Message );
					// If Path.GetExtension throws, the error is logged and null is returned.
					return result;
				}
				
				return temp ;
			}
		}

		public Version Vers { get; set; }

		public string ChangeLog { get; set; }

		public bool IsFirmware { get; set; }
		
		public long Size { get; set; }
		
		public long Received { get; set; }

		public FileDetails( string entry, string url, Version version, bool isFw, string changeLog = null )
		{
			Entry     = entry;
			Url       = url;
			Vers      = version;
			ChangeLog = changeLog;
			IsFirmware = isFw;
			// Received starts at zero, and the constructor does not set Size.
			Received   = 0;
		}
	}
}
