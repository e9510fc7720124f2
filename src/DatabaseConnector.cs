/*
 * Lazily created singleton that keeps one SQLite connection to database.db in the persistent data
 * folder. On first run it copies the bundled file out of StreamingAssets. The Create coroutine
 * must finish before Connection is used; until then Connection is null. Opening the connection
 * also calls CreateTable for each model type, so missing tables are added.
 */
using System.Collections;
using System.IO;
using SQLite;
using UnityEngine;
using UnityEngine.Networking;

public class DatabaseConnector
{
    private static DatabaseConnector _instance;
    private  const string _dbName = "database.db";
    private SQLiteConnection _connection;
    public static DatabaseConnector Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new DatabaseConnector();
            }
            return _instance;
        }
    }

    public SQLiteConnection Connection
    {
        get
        {
            return _connection;
        }
    }

    /// <summary>
    /// Copies the bundled database on first run and reopens the kept copy afterwards, so local data
    /// survives restarts. All the work happens in the first step, except the copy on Android, which
    /// waits for the package to be read.
    /// </summary>
    public IEnumerator Create()
    {
        string path = Path.Combine(Application.persistentDataPath, _dbName);

        // An existing file is simply reopened, so a newer bundled database never replaces the kept
        // copy.
        if(File.Exists(path))
        {
            CreateDatabase(path);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            // On Android, StreamingAssets sit inside the package and cannot be read with File
            // APIs, which is why UnityWebRequest fetches the bytes instead.
            yield return CreateInAndroid(path);
        }
        else
        {
            CreateOther(path);
        }

        yield break;
    }

    void CreateInEditor(string path)
    {
        CreateDatabase(path);
    }

    void CreateOther(string path)
    {
        File.Copy(Path.Combine(Application.streamingAssetsPath, _dbName), path);

        CreateDatabase(path);
    }

    IEnumerator CreateInAndroid(string path)
    {
        string dbPath = "jar:file://" + Application.dataPath + "!/assets/" + _dbName;

        using UnityWebRequest request = UnityWebRequest.Get(dbPath);
        yield return request.SendWebRequest();

        // On failure nothing is written and no connection is opened. Connection stays null, and a
        // later Create will try the copy again.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to copy DB from StreamingAssets: " + request.error);
            yield break;
        }

        File.WriteAllBytes(path, request.downloadHandler.data);

        CreateDatabase(path);
    }


    void CreateInIOS(string path)
    {
        File.Copy(Path.Combine(Application.dataPath, "Raw", _dbName), path);

        CreateDatabase(path);
    }

    void CreateTable<T>()
    {
        _connection.CreateTable<T>();
    }

    void CreateDatabase(string dbPath)
    {
        // The connection can read and write, creates the file if it is missing, and stores
        // DateTime values as ticks.
        _connection = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
        Debug.Log("Created database connection to " + dbPath);

        CreateTable<WELVARIOUser>();
        CreateTable<Role>();
        CreateTable<Grade>();
        CreateTable<Thematic>();
        CreateTable<Province>();
        CreateTable<District>();
        CreateTable<SchoolLevel>();
        CreateTable<School>();
        CreateTable<Lesson>();
    }
}
