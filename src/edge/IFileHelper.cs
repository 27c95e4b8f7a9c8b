/*
 * Contract that maps a file name to a local file path string.
 */
namespace edge
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string fileName);
    }
}
