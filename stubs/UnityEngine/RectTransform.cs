// Stand-in for Unity's RectTransform: a Transform with a UI rectangle. Here every GameObject's
// transform is one. anchoredPosition is the local position's x and y; sizeDelta and pivot are plain
// values from which rect is computed.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2 (100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2 (0.5f, 0.5f);

		internal RectTransform ()
		{
		}

		public Vector2 anchoredPosition {
			get { return new Vector2 (localPosition.x, localPosition.y); }
			set { localPosition = new Vector3 (value.x, value.y, localPosition.z); }
		}

		public Rect rect {
			get { return new Rect (-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}
	}
}
