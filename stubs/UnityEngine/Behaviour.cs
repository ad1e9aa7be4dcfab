// Stand-in for Unity's Behaviour: a component that can be enabled or disabled. Toggling `enabled`
// on an active object runs OnEnable/OnDisable.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		internal bool awoken;
		internal bool enableCalled;
		internal bool started;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				if (value)
					EngineLoop.Activate (this);
				else if (enableCalled) {
					enableCalled = false;
					Magic.Send (this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
		}
	}
}
