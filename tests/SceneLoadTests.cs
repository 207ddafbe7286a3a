using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace LANNOLIX.SceneManagement.Tests
{
    // SceneLoad.Instance and the stand-in are static, and xunit runs the tests of one class one at
    // a time, so every test stays in this class.
    public class SceneLoadTests
    {
        /// <summary>
        /// Wraps a lambda as an ICommand, so a test can record when SceneLoad runs the command and
        /// what is loaded at that moment.
        /// </summary>
        private class LogCommand : ICommand
        {
            private readonly Action _action;

            public LogCommand(Action action)
            {
                _action = action;
            }

            public void Execute()
            {
                _action();
            }
        }

        /// <summary>
        /// This singleton is shared, so whatever one test adds stays for the next unless it is
        /// removed. The _log list, by contrast, is new for each test, because xunit creates a fresh
        /// class instance per test.
        /// </summary>
        private readonly SceneLoad _sceneLoad = SceneLoad.Instance;
        private readonly List<string> _log = new List<string>();

        public SceneLoadTests()
        {
            // Each test starts from scene A alone, whatever an earlier test loaded.
            Host.BuildScenes = new[] { "A", "B", "C" };
            // A single-mode load unloads whatever earlier tests left loaded, so A ends up as the
            // only loaded and active scene.
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("A"));
        }

        private static bool IsLoaded(int sceneIndex)
        {
            return SceneManager.GetSceneByBuildIndex(sceneIndex).name != null;
        }

        [Fact]
        public void RequestedLoadCallbackIsToldTheNameBeforeTheLoad()
        {
            // The callback checks whether B (index 1) is loaded when it is told the name, so
            // "False" shows that it runs before the load.
            Action<string> callback = name => _log.Add(name + " loaded: " + IsLoaded(1));
            _sceneLoad.AddOnRequestedSceneLoad(callback);
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("B"));
            _sceneLoad.RemoveOnRequestedSceneLoad(callback);
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("C"));

            Assert.Equal(new[] { "B loaded: False" }, _log);
        }

        [Fact]
        public void SceneEventCallbacksAreAddedAndRemoved()
        {
            UnityAction<Scene, LoadSceneMode> onLoad =
                (scene, mode) => _log.Add($"loaded {scene.name} {mode}");
            UnityAction<Scene> onUnload = scene => _log.Add("unloaded " + scene.name);
            UnityAction<Scene, Scene> onActive = (from, to) => _log.Add($"active {from.name} {to.name}");
            _sceneLoad.AddOnSceneLoad(onLoad);
            _sceneLoad.AddOnSceneUnload(onUnload);
            _sceneLoad.AddOnActiveSceneChanged(onActive);

            Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("B"));
            Host.RunCoroutine(_sceneLoad.UnloadSceneAsync("B"));
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("C"));
            _sceneLoad.RemoveOnSceneLoad(onLoad);
            _sceneLoad.RemoveOnSceneUnload(onUnload);
            _sceneLoad.RemoveOnActiveSceneChanged(onActive);
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("A"));

            // Trace: the additive B load leaves A active, so no active change is logged. Unloading
            // B, which isn't active, logs only the unload. The single C load unloads A first, then
            // makes C active, then reports the load. The final load of A, after removal, adds
            // nothing.
            string[] expected = { "loaded B Additive", "unloaded B", "unloaded A", "active A C", "loaded C Single" };
            Assert.Equal(expected, _log);
        }

        [Fact]
        public void LoadByNameReplacesLoadedScenesThenRunsCommand()
        {
            Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("B"));
            LogCommand done = new LogCommand(() => _log.Add("done, C loaded: " + IsLoaded(2)));
            // The command runs once the load is done, so it sees C as loaded.
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("C", done));

            Assert.Equal(new[] { "done, C loaded: True" }, _log);
            Assert.False(IsLoaded(0) || IsLoaded(1));
        }

        [Fact]
        public void AdditiveLoadKeepsLoadedScenesThenRunsCommand()
        {
            Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("B", new LogCommand(() => _log.Add("done"))));

            Assert.Equal(new[] { "done" }, _log);
            Assert.True(IsLoaded(0) && IsLoaded(1));
        }

        [Fact]
        public void LoadByIndexTellsTheNameBeforeTheLoadThenRunsCommand()
        {
            Action<string> callback = name => _log.Add(name + " loaded: " + IsLoaded(1));
            _sceneLoad.AddOnRequestedSceneLoad(callback);
            LogCommand done = new LogCommand(() => _log.Add("done, B loaded: " + IsLoaded(1)));
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync(1, done));
            // Loading index 1 again while B is loaded still calls the callback with "B", which now
            // reports True; no command runs because none is given.
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync(1));
            _sceneLoad.RemoveOnRequestedSceneLoad(callback);

            Assert.Equal(new[] { "B loaded: False", "done, B loaded: True", "B loaded: True" }, _log);
            Assert.False(IsLoaded(0));
        }

        [Fact]
        public void UnloadByNameIndexAndSceneThenRunsCommand()
        {
            UnityAction<Scene> onUnload = scene => _log.Add("unloaded " + scene.name);
            LogCommand done = new LogCommand(() => _log.Add("done"));
            Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("B"));
            Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("C"));
            _sceneLoad.AddOnSceneUnload(onUnload);

            Host.RunCoroutine(_sceneLoad.UnloadSceneAsync("B", done));
            Host.RunCoroutine(_sceneLoad.UnloadSceneAsync(2, done));
            // GetSceneByBuildIndex(0) is evaluated while A is still loaded, so a Scene with a name
            // is passed; after the unload, the same call would give one whose name is null.
            Host.RunCoroutine(_sceneLoad.UnloadSceneAsync(SceneManager.GetSceneByBuildIndex(0), done));
            _sceneLoad.RemoveOnSceneUnload(onUnload);

            Assert.Equal(new[] { "unloaded B", "done", "unloaded C", "done", "unloaded A", "done" }, _log);
            Assert.False(IsLoaded(0) || IsLoaded(1) || IsLoaded(2));
        }

        [Fact]
        public void RequestedLoadCallbackIsKeptOnce()
        {
            Action<string> callback = _log.Add;
            // Expected: the second add of the same delegate and the null add leave one entry, and
            // removing null or a delegate that was never added changes nothing, so "B" is logged
            // once.
            _sceneLoad.AddOnRequestedSceneLoad(callback);
            _sceneLoad.AddOnRequestedSceneLoad(callback);
            _sceneLoad.AddOnRequestedSceneLoad(null);
            _sceneLoad.RemoveOnRequestedSceneLoad(null);
            _sceneLoad.RemoveOnRequestedSceneLoad(name => _log.Add("never added"));
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("B"));
            _sceneLoad.RemoveOnRequestedSceneLoad(callback);

            Assert.Equal(new[] { "B" }, _log);
        }

        [Fact]
        public void RequestedLoadCallbacksRunNewestFirstWhileTheListChanges()
        {
            Action<string> first = name => _log.Add("first");
            Action<string> last = name => _log.Add("last");
            Action<string> added = name => _log.Add("added");
            Action<string> removesItself = null;
            removesItself = name =>
            {
                _log.Add("removes itself");
                _sceneLoad.RemoveOnRequestedSceneLoad(removesItself);
                _sceneLoad.AddOnRequestedSceneLoad(added);
            };
            _sceneLoad.AddOnRequestedSceneLoad(first);
            _sceneLoad.AddOnRequestedSceneLoad(removesItself);
            _sceneLoad.AddOnRequestedSceneLoad(last);

            // Expected trace: the first load runs callbacks newest first (last, removes itself,
            // first). "added", added during that pass, waits for the next load, where it runs
            // first as the newest: added, last, first.
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("B"));
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("C"));
            _sceneLoad.RemoveOnRequestedSceneLoad(first);
            _sceneLoad.RemoveOnRequestedSceneLoad(last);
            _sceneLoad.RemoveOnRequestedSceneLoad(added);

            Assert.Equal(new[] { "last", "removes itself", "first", "added", "last", "first" }, _log);
        }

        [Fact]
        public void ThrowingRequestedLoadCallbackStopsTheLoad()
        {
            Action<string> callback = name => throw new InvalidOperationException(name);
            _sceneLoad.AddOnRequestedSceneLoad(callback);
            LogCommand done = new LogCommand(() => _log.Add("done"));
            // Record.Exception catches the exception that RunCoroutine lets through from the
            // callback, so the test can then check that the command never ran and B was not
            // loaded.
            Exception thrown =
                Record.Exception(() => Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("B", done)));
            _sceneLoad.RemoveOnRequestedSceneLoad(callback);

            Assert.IsType<InvalidOperationException>(thrown);
            Assert.Empty(_log);
            Assert.False(IsLoaded(1));
        }
    }
}
