using System;

namespace Calderix.Communication
{
	/// <summary>
	/// Writes timestamped lines to standard output; any thread may write.
	/// </summary>
	public class SystemLog
	{
		static SystemLog instance = new SystemLog();
		object lockObject = new object();

		public static SystemLog Instance
		{
			get { return instance; }
		}

		public void WriteLine(string line)
		{
			lock (lockObject)
			{
				Console.WriteLine(String.Format("{0:HH:mm:ss.fff} {1}", DateTime.Now, line));
			}
		}

		public static string GetHexString(byte[] data)
		{
			if (data == null)
			{
				return "";
			}
			return BitConverter.ToString(data).Replace('-', ' ');
		}
	}
}
