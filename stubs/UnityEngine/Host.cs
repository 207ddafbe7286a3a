// Stands in for Unity's engine so that the library runs outside it: the host's part, which
// Unity's build settings and MonoBehaviour.StartCoroutine would do.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// The build settings: scene names in build order, set by whoever runs the library.
        /// </summary>
        public static string[] BuildScenes = new string[0];

        /// <summary>
        /// Runs a coroutine to its end as StartCoroutine does: a yielded IEnumerator is stepped
        /// into and run to its end before the routine that yielded it goes on, and any other
        /// yielded value, such as null, stands for the next frame.
        /// </summary>
        public static void RunCoroutine(IEnumerator routine)
        {
            Stack<IEnumerator> running = new Stack<IEnumerator>();
            running.Push(routine);

            while (running.Count > 0)
            {
                IEnumerator current = running.Peek();

                if (!current.MoveNext())
                {
                    running.Pop();
                }
                else if (current.Current is IEnumerator nested)
                {
                    running.Push(nested);
                }
            }
        }
    }
}
