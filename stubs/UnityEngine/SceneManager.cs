// Stand-in for the Unity engine's SceneManagement (UnityEngine.dll): scenes from EngineLoop's scene table.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Index;
        internal Scene(int index) { m_Index = index; }
        public int buildIndex { get { return m_Index; } }
        public string name { get { return EngineLoop.SceneName(m_Index); } }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(EngineLoop.s_ActiveScene); }
        // Loaded at the start of the next frame (the engine loads at the end of the current one).
        public static void LoadScene(int sceneBuildIndex) { EngineLoop.RequestLoad(sceneBuildIndex); }
        public static void LoadScene(string sceneName)
        {
            int i = EngineLoop.SceneIndex(sceneName);
            if (i < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            else EngineLoop.RequestLoad(i);
        }
    }
}
