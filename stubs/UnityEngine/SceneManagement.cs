// Stands in for Unity's engine so that the library runs outside it: SceneManager keeps the
// loaded scenes and the active one, and does each load and unload at once.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Null for a Scene that stands for no loaded scene.
        /// </summary>
        public string name { get; }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path in the build settings of the scene at that build index, loaded or not.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return "Assets/" + Host.BuildScenes[buildIndex] + ".unity";
        }
    }

    public static class SceneManager
    {
        private static readonly List<Scene> _loadedScenes = new List<Scene>();
        private static Scene _activeScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// As in Unity, only a loaded scene is found; otherwise the Scene's name is null.
        /// </summary>
        public static Scene GetSceneByBuildIndex(int sceneBuildIndex)
        {
            return _loadedScenes.Find(scene => scene.name == Host.BuildScenes[sceneBuildIndex]);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(Host.BuildScenes[sceneBuildIndex], LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// Single unloads every loaded scene and makes the new one active; Additive keeps them
        /// and makes the new one active only when no scene was.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                List<Scene> unloadedScenes = new List<Scene>(_loadedScenes);
                _loadedScenes.Clear();

                foreach (Scene unloadedScene in unloadedScenes)
                {
                    sceneUnloaded?.Invoke(unloadedScene);
                }
            }

            Scene scene = new Scene(sceneName);
            _loadedScenes.Add(scene);

            if (mode == LoadSceneMode.Single || _activeScene.name == null)
            {
                SetActiveScene(scene);
            }

            sceneLoaded?.Invoke(scene, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(new Scene(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(Host.BuildScenes[sceneBuildIndex]);
        }

        /// <summary>
        /// A scene that isn't loaded changes nothing. When the active scene goes, the first scene
        /// left becomes active.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (_loadedScenes.Remove(scene))
            {
                sceneUnloaded?.Invoke(scene);

                if (scene.Equals(_activeScene))
                {
                    SetActiveScene(_loadedScenes.Count > 0 ? _loadedScenes[0] : default(Scene));
                }
            }

            return new AsyncOperation();
        }

        private static void SetActiveScene(Scene scene)
        {
            Scene previousScene = _activeScene;
            _activeScene = scene;
            activeSceneChanged?.Invoke(previousScene, scene);
        }
    }
}
