// Stand-in for UnityEngine's immediate-mode GUILayout: there is no screen here and OnGUI is not called, so layout calls draw nothing.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void Box(string text) { }
    }
}
