/*
 * Thin wrappers over System.IO that check for existence first. Directory creation and the file and
 * directory deletes catch any exception and only log it, so callers get no failure signal. The
 * read and list helpers return null or an empty array for a missing path instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class FileUtil
{

  public static void EnsureDirectoryExists(string path)
  {
    try
    {
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
    }
    catch (Exception e)
    {
      Debug.Log($"Ensure directory exists '${path}' error. Error: ${e}");
    }
  }

  /// <summary>
  /// Recursive by default, so the directory's contents are removed with it.
  /// </summary>
  public static void DeleteDirectory(string path, bool recursive = true)
  {
    try
    {
      if (Directory.Exists(path))
      {
        Directory.Delete(path, recursive);
      }
    }
    catch (Exception e)
    {
      Debug.Log($"Delete directory '${path}' error. Error: ${e}");
    }
  }

  public static bool DirectoryExists(string path)
  {
    return Directory.Exists(path);
  }

  public static string[] GetDirectories(string path)
  {
    if (Directory.Exists(path))
    {
      return Directory.GetDirectories(path);
    }

    return Array.Empty<string>();
  }

  public static void DeleteFile(string path)
  {
    try
    {
      if (File.Exists(path))
      {
        File.Delete(path);
      }
    }
    catch (Exception e)
    {
      Debug.Log($"Delete file '${path}' error. Error: ${e}");
    }
  }

  public static bool FileExists(string path)
  {
    return File.Exists(path);
  }

  public static string ReadAllText(string path, Encoding encoding = null)
  {
    if (File.Exists(path))
    {
      // Without an encoding the text is read as UTF-8; a missing file gives null, not an empty
      // string.
      return File.ReadAllText(path, encoding ?? Encoding.UTF8);
    }

    return null;
  }

  public static byte[] ReadAllBytes(string path, Encoding encoding = null)
  {
    if (File.Exists(path))
    {
      return File.ReadAllBytes(path);
    }

    return null;
  }
}
