namespace CoreLib
{
    /// <summary>
    /// Picks whether files, directories, or both are meant.
    /// </summary>
    public enum ZipContents
    {
        Files,
        Directories,
        All
    }
}
