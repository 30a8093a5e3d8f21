// Stand-in for the engine's UI, event system and scene manager: each part keeps the state that a
// screen would show; nothing is laid out or drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Sprite sprite;
        public Color32 color;
    }

    public class Slider : Component
    {
        public float value;
    }

    public class ScrollRect : Component
    {
        public bool vertical = true;
    }

    public class Outline : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();

        /// <summary>No UI is laid out on the screen, so no pointer is ever over it.</summary>
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        /// <summary>Loads at the end of the frame, with the builder that Engine.scenes holds for the index.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}
