using System.IO.Compression;

public static class ZipUtil
{
    /// <summary>
    /// Unpacks the whole zip into destDir, creating the folder first; files already there are
    /// overwritten.
    /// </summary>
    public static void ExtractZip(string zipPath, string destDir)
    {
        FileUtil.EnsureDirectoryExists(destDir);
        ZipFile.ExtractToDirectory(zipPath, destDir, true);
    }
}
