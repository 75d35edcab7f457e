/*
 * Runs install checks on the folder above Application.dataPath, each returning true when something
 * unexpected is found. CheckSteamVersion looks for certain file patterns in that folder;
 * CheckFakeDlc asks Steam whether one DLC app id is installed; CheckExeChecksum compares CRC32
 * values of the executables and the managed Main.dll against a list of expected values. A folder
 * that does not exist makes the file checks return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

namespace com.drarezo.utilities.build
{
	public class VersionValidator
	{
		private static string EXPECTED_CHKSUM = "0x41E3B4E0 0x2EA2B781 0xD6AC9203 0xDEADC0DE 0xDEADC0DE 0xDEADC0DE 0xDEADC0DE 0xDEADC0DE 0xDEADC0DE 0xDEADC0DE ";

		public static bool CheckSteamVersion()
		{
			// Appending "/../" points at the parent of Application.dataPath.
			string path = GetApplicationPath() + "/../";
			if (!Directory.Exists(path))
			{
				return false;
			}

			//pirated version - probably
			//steam doesn't ship with txt files
			if (Directory.GetFiles(path, "*.txt").Length > 0 && !File.Exists(path + "steam_appid.txt"))
			{
				// Any .txt file in the folder triggers this unless steam_appid.txt is also
				// present.
				return true;
			}

			//most pirated version containers - declared explicitly
			if (Directory.GetFiles(path, "*.co*").Length > 0 ||
				Directory.GetFiles(path, "*SteamEmu.*").Length > 0 ||
				Directory.GetFiles(path, "cert.bin").Length > 0 ||
				Directory.GetFiles(path, "unins000.*").Length > 0
				)
			{
				/*
				 	steam_api.dll - .co??, CODEX
					unins000.exe - +smartsteamemu
					SteamEmu.ini - +smartsteamemu
					SmartSteamEmu.ini - +smartsteamemu
					cert.bin - CODEX
				 */
				return true;
			}

			return false;
		}
		

		public static bool CheckFakeDlc()
		{
			try
			{
				if (SteamManager.Initialized)
				{
					// An uninitialized Steam connection or any exception gives false, so failures
					// count as no finding.
					return Steamworks.SteamApps.BIsDlcInstalled(new Steamworks.AppId_t(792580));
				}
				return false;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return false;
			}
		}

		public static bool CheckExeChecksum()
		{
			string path = GetApplicationPath() + "/../";
			if (!Directory.Exists(path))
			{
				return false;
			}

			// Main.dll is read from the Managed folder inside dataPath, in addition to the
			// executables.
			string managedLibPath = GetApplicationPath() + "/Managed/";

			Debug.Log("Checking directory: " + path + " ; " + managedLibPath);

			string[] files = Directory.GetFiles(path, "*.exe");
			var additionalToCheck = new string[] { managedLibPath + "Main.dll" };

			if (files.Length + additionalToCheck.Length == 0)
			{
				Debug.LogWarning("VersionValidator: No files to do checksum check");
				return true;
			}

			// The trailing space leaves an empty last entry; it and the entries IsRestricted
			// matches are filtered out next.
			string[] chksumStrings = EXPECTED_CHKSUM.Split(' ');

			var checksums = chksumStrings.Where(ck => !IsRestricted(ck)).Where(ck => !string.IsNullOrEmpty(ck)).ToList();
			if (checksums.Count == 0)
			{
				Debug.LogWarning("No checksums to check - bailing out");
				return false;
			}

			// These two flags and the shrinking checksums list decide the result after every file
			// has been read.
			bool unexpectedChecksumMatched = false;
			bool fileAccessProblem = false;

			foreach (string file in files.Concat(additionalToCheck))
			{
				DebugLogOnlyEditor("Checking file " + file);
				// A failed read leaves crc32 at 0, formatted as "0x0", which then goes through the
				// same comparison as a real sum.
				uint crc32 = 0;

				try
				{
					byte[] allBytes = File.ReadAllBytes(file);
					crc32 = com.drarezo.utilities.crypto.Crc32.CountCrcNoZeros(allBytes);
					Debug.LogFormat("File size = {0}", allBytes.Length);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					fileAccessProblem = true;
				}

				// Uppercase hex without padding, e.g. 255 becomes "0xFF"; the expected list must
				// use the same form.
				string localcrc32String = string.Format("0x{0:X}", crc32);
				DebugLogOnlyEditor("CRC sum is " + localcrc32String + " -- " + crc32);


				if (IsRestricted(localcrc32String))
				{
					Debug.LogWarningFormat("Restricted checksum {0} was encountered for {1}", localcrc32String, Path.GetFileName(file));
				}
				else if (checksums.Contains(localcrc32String))
				{
					// Each expected sum is consumed once, so two files with the same CRC match
					// only one entry and the second counts as unexpected.
					checksums.Remove(localcrc32String);
				}
				else
				{
					Debug.LogWarningFormat("Unexpected checksum {0} was encountered for {1}", localcrc32String, Path.GetFileName(file));
					unexpectedChecksumMatched = true;
				}
			} //loop files

			//check for sum integrity + if there was any outstanding item which wasn't checked against
			if (checksums.Count > 0 && !fileAccessProblem)
			{
				// Leftover sums count only when every file was read, since a read failure would
				// also leave sums unmatched.
				Debug.LogWarningFormat("Some checksums were not matched {0}", string.Join(",", checksums.ToArray()));
				return true;
			}
			else if (unexpectedChecksumMatched)
			{
				return true;
			}

			// Reached when no unexpected sum appeared and either every expected sum matched or a
			// read failed.
			return false;

		}

		private static bool IsRestricted(string ck)
		{
			return ck == "0xDEADC0DE" || ck == "0x000000";
		}

		private static void DebugLogOnlyEditor(string v)
		{
		}

		/// <summary>
		/// Every path in the checks is built from this, so they all follow Application.dataPath.
		/// </summary>
		public static string GetApplicationPath()
		{
			return Application.dataPath;
		}
	}
}
