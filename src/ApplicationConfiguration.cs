namespace DallaLia
{
    /// <summary>
    /// net48 has no source generator for this class; it does what the generated one does there.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
