// Stands in for Unity's AudioClip: a named placeholder with no samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Length in seconds; a placeholder has none.</summary>
        public float length { get; set; }
    }
}
