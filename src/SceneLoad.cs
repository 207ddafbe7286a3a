using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;
using LANNOLIX.Commands;
using UnityEngine;

namespace LANNOLIX.SceneManagement
{
    /// <summary>
    /// Wraps Unity's SceneManager so loads and unloads run as coroutines, tells registered
    /// callbacks the scene name before a load starts, and forwards SceneManager's own events to
    /// subscribers.
    /// </summary>
    public class SceneLoad
    {
        private static SceneLoad _instance = null;

        /// <summary>
        /// The singleton instance of SceneLoad.
        /// Use this property to access the singleton instance of SceneLoad.
        /// </summary>
        public static SceneLoad Instance
        {
            get
            {
                // Created on first access and never cleared, so the handlers its constructor adds
                // to SceneManager stay attached for the rest of the run.
                if (_instance == null)
                {
                    _instance = new SceneLoad();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Nice to have implementing hooks when a scene load is requested.
        /// </summary>
        /// <remarks>
        /// Allows features that hook into scene loads to begin pre-loading data prior to
        /// actually loading a scene allowing data to be available just after actually loading
        /// the scene.
        /// </remarks>
        private List<Action<string>> _addOnRequestedSceneLoadCallbacks = new List<Action<string>>();

        /// <summary>
        /// Protected so subclasses can be built; every instance made this way adds its own
        /// SceneManager handlers.
        /// </summary>
        protected SceneLoad()
        {
            // Ensure that SceneLoad is setup to respond to Unity SceneManager scene load events.
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        public void AddOnRequestedSceneLoad(Action<string> callback)
        {
            if (callback != null)
            {
                foreach (Action<string> existingCallback in _addOnRequestedSceneLoadCallbacks)
                {
                    // Delegate equality compares target and method, so the same method on the same
                    // object is stored once and called once per load.
                    if (existingCallback == callback)
                    {
                        return;
                    }
                }

                _addOnRequestedSceneLoadCallbacks.Add(callback);
            }
        }

        public void RemoveOnRequestedSceneLoad(Action<string> callback)
        {
            if (callback != null)
            {
                // Removes a single match, which is enough because AddOnRequestedSceneLoad never
                // stores a duplicate. A null or unregistered callback changes nothing.
                for (int i = _addOnRequestedSceneLoadCallbacks.Count - 1; i >= 0; --i)
                {
                    if (_addOnRequestedSceneLoadCallbacks[i] == callback)
                    {
                        _addOnRequestedSceneLoadCallbacks.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Used to let all subscribing callbacks know that SceneLoad is about to get/request a scene load.  
        /// This allows an opportunity for features to begin loading data that they would need for a 
        /// scene pre-load to improve user experience.  For example pre-caching NavMesh data.
        /// </summary>
        /// <param name="sceneName">Scene loaded</param>
        protected void DispatchOnRequestedSceneLoad(string sceneName)
        {
            // Runs the newest callback first. Walking down from the end means a callback that
            // removes itself while being called does not make the loop skip or repeat another. A
            // callback added during dispatch is first called on the next load.
            for (int i = _addOnRequestedSceneLoadCallbacks.Count - 1; i >= 0; --i)
            {
                // An exception here stops the remaining callbacks and the load is never started,
                // because dispatch runs before SceneManager.LoadSceneAsync is called.
                _addOnRequestedSceneLoadCallbacks[i](sceneName);
            }
        }

        public void AddOnSceneLoad(UnityEngine.Events.UnityAction<Scene, LoadSceneMode> callback)
        {
            // Passed straight to SceneManager with no duplicate check, so adding the same delegate
            // twice makes it fire twice, and removal must pass an equal delegate.
            SceneManager.sceneLoaded += callback;
        }

        public void RemoveOnSceneLoad(UnityEngine.Events.UnityAction<Scene, LoadSceneMode> callback)
        {
            SceneManager.sceneLoaded -= callback;
        }

        public void AddOnSceneUnload(UnityEngine.Events.UnityAction<Scene> callback)
        {
            SceneManager.sceneUnloaded += callback;
        }

        public void RemoveOnSceneUnload(UnityEngine.Events.UnityAction<Scene> callback)
        {
            SceneManager.sceneUnloaded -= callback;
        }

        public void AddOnActiveSceneChanged(UnityEngine.Events.UnityAction<Scene, Scene> callback)
        {
            SceneManager.activeSceneChanged += callback;
        }

        public void RemoveOnActiveSceneChanged(UnityEngine.Events.UnityAction<Scene, Scene> callback)
        {
            SceneManager.activeSceneChanged -= callback;
        }

        public IEnumerator LoadSceneAsync(int sceneIndex)
        {
            // The nested enumerator only runs when this is driven by Unity's StartCoroutine, which
            // steps into a yielded IEnumerator; iterating it by hand would never start the load.
            yield return LoadSceneAsync(sceneIndex, null);
        }

        public IEnumerator LoadSceneAsync(int sceneIndex, ICommand onComplete)
        {
            // Identify the scene name.
            string sceneName = Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(sceneIndex));

            // Notify implementations that SceneLoad is about to request a scene load.
            if (!String.IsNullOrEmpty(sceneName))
            {
                // An index with no scene in the build settings gives no name and the callbacks are
                // skipped. The name-based loads always notify, even for an empty name.
                DispatchOnRequestedSceneLoad(sceneName);
            }

            // Start the async load operation.
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneIndex);

            // Wait until the scene is loaded.
            while (!op.isDone)
            {
                // Polls once per frame; the command below runs on the first frame isDone is seen
                // true.
                yield return null;
            }

            // Execute the command if it is set.
            if (onComplete != null)
            {
                onComplete.Execute();
            }
        }

        /// <summary>
        /// Unloads the specified scene name from the SceneManager's list of Active Scenes.
        /// </summary>
        /// <param name="sceneName">Name of the scene to be unloaded.</param>
        public IEnumerator UnloadSceneAsync(string sceneName)
        {
            yield return UnloadSceneAsync(sceneName, null);
        }

        /// <summary>
        /// Unloads the specified scene name from the SceneManager's list of Active Scenes.
        /// </summary>
        /// <param name="sceneName">Name of the scene to be unloaded.</param>
        public IEnumerator UnloadSceneAsync(string sceneName, ICommand onComplete)
        {
            // Start the async unload operation.
            AsyncOperation op = SceneManager.UnloadSceneAsync(sceneName);

            // Wait until the scene is unloaded.
            while (!op.isDone)
            {
                yield return null;
            }

            // Execute the command if it is set.
            if (onComplete != null)
            {
                onComplete.Execute();
            }
        }

        /// <summary>
        /// Unloads the specified scene index from the Scene Manager's list of Active Scenes.
        /// </summary>
        /// <param name="sceneIndex">Build Settings scene index of the scene to be unloaded.</param>
        public IEnumerator UnloadSceneAsync(int sceneIndex)
        {
            yield return UnloadSceneAsync(sceneIndex, null);
        }

        /// <summary>
        /// Unloads the specified scene index from the Scene Manager's list of Active Scenes.
        /// </summary>
        /// <param name="sceneIndex">Build Settings scene index of the scene to be unloaded.</param>
        public IEnumerator UnloadSceneAsync(int sceneIndex, ICommand onComplete)
        {
            // Start the async unload operation.
            AsyncOperation op = SceneManager.UnloadSceneAsync(sceneIndex);

            // Wait until the scene is unloaded.
            while (!op.isDone)
            {
                yield return null;
            }

            // Execute the command if it is set.
            if (onComplete != null)
            {
                onComplete.Execute();
            }
        }

        /// <summary>
        /// Unloads the specified scene instance from the Scene Manager's list of Active Scenes.
        /// </summary>
        /// <param name="scene">The scene to be unloaded.</param>
        public IEnumerator UnloadSceneAsync(Scene scene)
        {
            yield return UnloadSceneAsync(scene, null);
        }

        /// <summary>
        /// Unloads the specified scene instance from the Scene Manager's list of Active Scenes.
        /// </summary>
        /// <param name="scene">The scene to be unloaded.</param>
        public IEnumerator UnloadSceneAsync(Scene scene, ICommand onComplete)
        {
            // Start the async unload operation.
            AsyncOperation op = SceneManager.UnloadSceneAsync(scene);

            // Wait until the scene is unloaded.
            while (!op.isDone)
            {
                yield return null;
            }

            // Execute the command if it is set.
            if (onComplete != null)
            {
                onComplete.Execute();
            }
        }

        /// <summary>
        /// Loads a Scene
        /// </summary>
        /// <param name="sceneName">Scene Name</param>
        public IEnumerator LoadSceneAsync(string sceneName)
        {
            yield return LoadSceneAsync(sceneName, null);
        }

        /// <summary>
        /// Loads a Scene
        /// </summary>
        /// <param name="sceneName">Scene Name</param>
        public IEnumerator LoadSceneAsync(string sceneName, ICommand onComplete)
        {
            // Notify implementations that SceneLoad is about to request a scene load.
            DispatchOnRequestedSceneLoad(sceneName);

            // Start the scene loading.
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneName);

            // Wait until the scene is loaded.
            while (!op.isDone)
            {
                yield return null;
            }

            // Execute the command if it is set.
            if (onComplete != null)
            {
                onComplete.Execute();
            }
        }

        /// <summary>
        /// Loads a Scene with Additive Mode.  
        /// The Scene gets loaded into the Hierarchy next to whatever Scenes were already in it.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        public IEnumerator LoadSceneAdditiveAsync(string sceneName)
        {
            yield return LoadSceneAdditiveAsync(sceneName, null);
        }

        /// <summary>
        /// Loads a Scene with Additive Mode.  
        /// The Scene gets loaded into the Hierarchy next to whatever Scenes were already in it.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        public IEnumerator LoadSceneAdditiveAsync(string sceneName, ICommand onComplete)
        {
            // Notify implementations that SceneLoad is about to request a scene load.
            DispatchOnRequestedSceneLoad(sceneName);

            // Start the scene loading.
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            // Wait until the scene is loaded.
            while (!op.isDone)
            {
                // Additive mode keeps the scenes already loaded, whereas LoadSceneAsync replaces
                // them.
                yield return null;
            }

            // Execute the command if it is set.
            if (onComplete != null)
            {
                onComplete.Execute();
            }
        }

        #region Event Handlers

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
        }

        private void OnSceneUnloaded(Scene scene)
        {
        }

        private void OnActiveSceneChanged(Scene fromScene, Scene toScene)
        {
        }

        #endregion
    }
}
