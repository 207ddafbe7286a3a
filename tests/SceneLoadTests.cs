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

        private readonly SceneLoad _sceneLoad = SceneLoad.Instance;
        private readonly List<string> _log = new List<string>();

        public SceneLoadTests()
        {
            // Each test starts from scene A alone, whatever an earlier test loaded.
            Host.BuildScenes = new[] { "A", "B", "C" };
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("A"));
        }

        private static bool IsLoaded(int sceneIndex)
        {
            return SceneManager.GetSceneByBuildIndex(sceneIndex).name != null;
        }

        [Fact]
        public void LoadByNameReplacesLoadedScenesThenRunsCommand()
        {
            Host.RunCoroutine(_sceneLoad.LoadSceneAdditiveAsync("B"));
            LogCommand done = new LogCommand(() => _log.Add("done, C loaded: " + IsLoaded(2)));
            Host.RunCoroutine(_sceneLoad.LoadSceneAsync("C", done));

            Assert.Equal(new[] { "done, C loaded: True" }, _log);
            Assert.False(IsLoaded(0) || IsLoaded(1));
        }
    }
}
