// Stand-in for Unity's TextAsset: a text file's contents (text and bytes); ToString gives the text.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset () : this (new byte[0])
		{
		}

		public TextAsset (string text) : this (Encoding.UTF8.GetBytes (text ?? ""))
		{
		}

		internal TextAsset (byte[] data)
		{
			this.data = data;
		}

		public string text {
			get {
				int skip = data.Length >= 3 && data [0] == 0xEF && data [1] == 0xBB && data [2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString (data, skip, data.Length - skip);
			}
		}

		public byte[] bytes {
			get { return data; }
		}

		public override string ToString ()
		{
			return text;
		}
	}
}
