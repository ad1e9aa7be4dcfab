// Stands in for Unity's Texture: the base of the image placeholders, holding a size.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }
}
