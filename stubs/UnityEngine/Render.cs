// Stand-in for the Unity engine: the camera, sprites, text and UI fields. Nothing is drawn; each
// keeps what a screen would show.
namespace UnityEngine {
	public class Camera : Behaviour {
		const float screenWidth = 800, screenHeight = 600;

		// Set by the host: the camera tagged MainCamera.
		public static Camera main { get; set; }

		public float orthographicSize = 5;

		// Orthographic: orthographicSize is half the screen's height in world units.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 d = position - transform.position;
			float pixelsPerUnit = screenHeight / 2 / orthographicSize;
			return new Vector3(screenWidth / 2 + d.x * pixelsPerUnit, screenHeight / 2 + d.y * pixelsPerUnit, d.z);
		}
	}

	// A blank placeholder with a name.
	public class Sprite : Object {
	}

	public class SpriteRenderer : Component {
		public Sprite sprite;
	}

	public class TextMesh : Component {
		public string text;
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}

	public class InputField : Component {
		public string text;
	}
}

namespace UnityEngine.SceneManagement {
	// GameServer imports this namespace; it calls nothing in it.
	public static class SceneManager {
	}
}
