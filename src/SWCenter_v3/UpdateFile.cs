namespace SWCenter_v3
{
    /// <summary>
    /// An update package the user picked: File is its name, Path its full path.
    /// </summary>
    public class UpdateFile
    {
        public string File;
        public string Path;
    }
}
