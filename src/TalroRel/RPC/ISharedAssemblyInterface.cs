namespace TalroRel.RPC
{
    /// <summary>
    /// The calls that the shell service answers over .NET Remoting IPC: each switches the shell
    /// that Windows starts at logon.
    /// </summary>
    public interface ISharedAssemblyInterface
    {
        /// <summary>Sets the Windows desktop, explorer.exe, as the shell.</summary>
        void SetStandartShell();

        /// <summary>Sets the launcher as the shell again.</summary>
        void SetCustomShell();
    }
}
