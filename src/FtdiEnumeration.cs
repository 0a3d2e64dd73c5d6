/*
 * Lists attached FTDI adapters that report a non-empty serial number and wraps each one as
 * FtdiAdapterInfo. It also answers whether a given serial is among them. The driver wrapper is
 * created lazily, only when ftd2xx.dll exists in the system folder, and creation is retried on
 * each listing call.
 */
using FTD2XX_NET;
using System;
using System.Collections.Generic;
using System.IO;

namespace Calderix.Communication
{
	public class FtdiEnumeration
	{
		FTDI ftdi;

		public FtdiEnumeration()
		{
			initFtdi();
		}

		private void initFtdi()
		{
			if (ftdi == null)
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\ftd2xx.dll";
				if (File.Exists(path))
				{
					ftdi = new FTDI();
				}
			}
		}

		/// <summary>
		/// Returns false when listing fails; the serial comparison is exact and case-sensitive.
		/// </summary>
		public bool IsAvailable(string serial)
		{
			bool ok = false;

			List<FtdiAdapterInfo> list = GetFtdiAdapterList();
			if (list != null)
			{
				foreach (FtdiAdapterInfo info in list)
				{
					if (info.Serial == serial)
					{
						ok = true;
					}
				}
			}

			return ok;
		}

		public List<FtdiAdapterInfo> GetFtdiAdapterList()
		{
			initFtdi();

			List<FtdiAdapterInfo> list = null;
			try
			{
				if (ftdi != null)
				{
					list = new List<FtdiAdapterInfo>();
					// The array has a fixed 64 slots; slots the driver leaves null are skipped
					// below.
					FTDI.FT_DEVICE_INFO_NODE[] deviceList = new FTDI.FT_DEVICE_INFO_NODE[64];
					FTDI.FT_STATUS status = ftdi.GetDeviceList(deviceList);
					if (status == FTDI.FT_STATUS.FT_OK)
					{
						for (uint i = 0; i < deviceList.Length; ++i)
						{
							if (deviceList[i] != null && deviceList[i].SerialNumber != "")
							{
								list.Add(new FtdiAdapterInfo(deviceList[i].Description, deviceList[i].SerialNumber));
							}
						}
					}
					else
					{
						SystemLog.Instance.WriteLine("GetFtdiAdapterList ftdi.GetDeviceList failed");
						list = null;
					}
				}
			}
			catch (Exception e) // for some reason sometimes GetDeviceList throws exception
			{
				SystemLog.Instance.WriteLine("GetFtdiAdapterList failed " + e.Message);
				list = null;
			}

			// Null means the library is missing or listing failed, which is different from an
			// empty list meaning no adapters were found.
			return list;
		}
		
		~FtdiEnumeration()
		{
			if (ftdi != null)
			{
				ftdi.Close();
			}
		}
	}
}
