// Stand-in for Unity's legacy Network API: the local player's external address (the loopback
// address here) and Connect, which opens nothing and reports no error.
namespace UnityEngine
{
	public enum NetworkConnectionError
	{
		NoError = 0
	}

	public struct NetworkPlayer
	{
		public string externalIP {
			get { return "127.0.0.1"; }
		}
	}

	public static class Network
	{
		public static NetworkPlayer player {
			get { return new NetworkPlayer (); }
		}

		public static NetworkConnectionError Connect (string IP)
		{
			return NetworkConnectionError.NoError;
		}
	}
}
