// Stands in for Unity's engine so that the library runs outside it: the engine types that
// SceneLoad calls, each with only the members it calls.

namespace UnityEngine
{
    /// <summary>
    /// The stand-in does each load and unload at once, so every operation it returns is done.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone
        {
            get { return true; }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
