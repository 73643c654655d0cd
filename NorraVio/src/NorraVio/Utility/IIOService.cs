using System.Xml.Serialization;


namespace NorraVio.Utility
{
    /// <summary>
    /// Interface for presenting files
    /// </summary>
    public interface IIOService
    {
        /// <summary>
        /// Returns the chosen path, starting from the given default.
        /// </summary>
        string OpenFileDialog(string defaultPath);
        void OutputString(string output);
        void OutputDebugString(string output);

    }
}
