namespace LANNOLIX.Commands
{
    /// <summary>
    /// A piece of work handed in by the library's caller, run by SceneLoad when a load or unload
    /// is done.
    /// </summary>
    public interface ICommand
    {
        void Execute();
    }
}
