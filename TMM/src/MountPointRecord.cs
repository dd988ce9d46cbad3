/*
 * Parses one semicolon-separated source-table line that begins with "STR" into a record holding
 * the mount point name, format and navigation system, and keeps the whole line as TableEntry. Two
 * records are equal when their full lines match, so the hash is taken from that line too.
 */
using System;
using Xamarin.Forms;

namespace TMM
{
	public class MountPointRecord
	{
		public static string STR = "STR";

		//STR;MP0000;LIGHTWEIGHT_MP0000_v0.1;RTCM 3.1;2(1);0;GNSS;Brimeto;CAN;0.00;N;N;5300;GPS+GLONAS;;2;MP0000-1;USA; 28.53;-81.38;BTFS 0.1m BKLD 120.09m BWPB 120.12m BLAK 151.11m GMII 270.74m FLOC 0.19m DHAR 137.52m;NONE;;;;;;
		private static readonly int MOUNTPOINT_POSITION = 1;
		private static readonly int FORMAT_POSITION = 3;
		private static readonly int NAV_SYSTEM_POSITION = 6;

		public string MountPointName { get; } = "";
		private readonly string format;
		private readonly string navSystem;
		public string TableEntry { get; }

		private MountPointRecord(string mountPoint, string format, string navSystem, string tableEntry)
		{
			MountPointName = mountPoint;
			this.format = format;
			this.navSystem = navSystem;
			TableEntry = tableEntry;
		}

		public bool IsValid()
		{
			return !String.IsNullOrEmpty(MountPointName);
        }

		public static MountPointRecord ParseTableString(string line)
		{
			// IndexOf must return 0, so "STR" has to start the line; a line containing it further
			// in is rejected with null.
			if (line.IndexOf(STR) != 0)
				return null;

			string[] recordStrings = line.Split(';');
			// A line with fewer than 17 fields is logged and rejected, even though only fields 1,
			// 3 and 6 are read.
			if (recordStrings.Length < 17)
			{
				LOG.D("Mount Point Record does not have enough parameters");
				return null;
			}

			return new MountPointRecord(recordStrings[MOUNTPOINT_POSITION], recordStrings[FORMAT_POSITION], recordStrings[NAV_SYSTEM_POSITION], line);
		}

		public override string ToString()
		{
			return MountPointName;
		}

		public override bool Equals(object obj)
		{
			// A non-record or null argument makes the cast yield null, and string.Equals(null)
			// returns false.
			return this.TableEntry.Equals((obj as MountPointRecord)?.TableEntry);
		}

		public override int GetHashCode()
		{
			return this.TableEntry.GetHashCode();
		}

		public string[] ToArray()
		{
			// The order is name, format, navigation system, matching the positions taken from the
			// table line.
			return new string[]{ MountPointName, format, navSystem };
		}
	}
}
