using System;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LANNOLIX.SceneManagement.Example
{
    /// <summary>
    /// Does the host's part that Unity would: sets the build settings from the arguments and
    /// drives SceneLoad's coroutines, printing each callback, event and completed command.
    /// </summary>
    public static class Program
    {
        private class PrintCommand : ICommand
        {
            private readonly string _message;

            public PrintCommand(string message)
            {
                _message = message;
            }

            public void Execute()
            {
                Console.WriteLine("done: " + _message);
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: example SCENE0 SCENE1 SCENE2 [SCENE...]");
                return 1;
            }

            Host.BuildScenes = args;
            SceneLoad sceneLoad = SceneLoad.Instance;

            sceneLoad.AddOnRequestedSceneLoad(name => Console.WriteLine("requested load: " + name));
            sceneLoad.AddOnSceneLoad(
                (scene, mode) => Console.WriteLine($"loaded: {scene.name} ({mode})"));
            sceneLoad.AddOnSceneUnload(scene => Console.WriteLine("unloaded: " + scene.name));
            sceneLoad.AddOnActiveSceneChanged(
                (from, to) => Console.WriteLine($"active: {from.name} -> {to.name}"));

            // Host.RunCoroutine drives each coroutine to its end, as Unity's StartCoroutine would.
            Host.RunCoroutine(
                sceneLoad.LoadSceneAsync(args[0], new PrintCommand("load " + args[0])));
            Host.RunCoroutine(
                sceneLoad.LoadSceneAdditiveAsync(args[1], new PrintCommand("add " + args[1])));
            Host.RunCoroutine(
                sceneLoad.LoadSceneAdditiveAsync(args[2], new PrintCommand("add " + args[2])));
            Host.RunCoroutine(
                sceneLoad.UnloadSceneAsync(args[1], new PrintCommand("unload " + args[1])));
            Host.RunCoroutine(sceneLoad.UnloadSceneAsync(2, new PrintCommand("unload index 2")));

            // The requested-load callback is told the name from the build settings.
            Host.RunCoroutine(sceneLoad.LoadSceneAsync(0, new PrintCommand("load index 0")));

            Scene first = SceneManager.GetSceneByBuildIndex(0);
            Host.RunCoroutine(
                sceneLoad.UnloadSceneAsync(first, new PrintCommand("unload scene " + first.name)));
            return 0;
        }
    }
}
