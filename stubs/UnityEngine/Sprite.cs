// Stands in for Unity's Sprite: a blank placeholder holding its texture, rect and pivot.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = "", texture = texture, rect = rect, pivot = pivot };
        }
    }
}
