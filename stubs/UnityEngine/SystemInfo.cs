// Stand-in for Unity's SystemInfo: a handheld device whose unique identifier is stable for its
// persistent-data folder (so two clients on one machine differ).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier {
			get {
				byte[] hash = SHA1.HashData (Encoding.UTF8.GetBytes (Application.persistentDataPath));
				return Convert.ToHexString (hash).ToLowerInvariant ();
			}
		}

		public static DeviceType deviceType {
			get { return DeviceType.Handheld; }
		}

		public static string deviceModel {
			get { return "StandIn Phone"; }
		}
	}
}
