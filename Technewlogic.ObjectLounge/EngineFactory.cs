namespace Technewlogic.ObjectLounge
{
    /// <summary>
    /// Creates engines.
    /// </summary>
    public static class EngineFactory
    {
        /// <summary>
        /// Opens the store file at <paramref name="path"/>, creating it when absent, and fills the
        /// entity collections of <paramref name="context"/> with what it holds.
        /// </summary>
        public static Engine<T> CreateEngine<T>(string path, T context)
        {
            return new Engine<T>(path, context);
        }
    }
}
