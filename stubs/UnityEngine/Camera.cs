// Stands in for Unity's Camera: plain view values; Camera.main is the first enabled camera on an
// active object tagged MainCamera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Aspect;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.gameObject.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        /// <summary>Width over height: the screen's, unless a value has been set.</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            }
            set { m_Aspect = value; }
        }
    }
}
