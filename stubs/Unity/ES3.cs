// Stand-in for Easy Save 3's ES3 static class: values kept by key in one JSON file,
// persistentDataPath/SaveFile.es3, written on every Save and read again after Engine.Reset.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;

public static class ES3
{
    static JObject _values;
    static ES3() => Engine.ResetHooks += () => _values = null;

    // Dates stay strings in the file and come back with their exact ticks and Kind.
    static readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
        DateParseHandling = DateParseHandling.None,
    });

    static string FilePath => Path.Combine(Application.persistentDataPath, "SaveFile.es3");

    static JObject Values
    {
        get
        {
            if (_values != null) return _values;
            if (!File.Exists(FilePath)) return _values = new JObject();
            using var reader = new JsonTextReader(new StringReader(File.ReadAllText(FilePath))) { DateParseHandling = DateParseHandling.None };
            return _values = JObject.Load(reader);
        }
    }

    public static void Save<T>(string key, T value)
    {
        Values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, _serializer);
        File.WriteAllText(FilePath, Values.ToString());
    }

    public static T Load<T>(string key)
    {
        if (!Values.TryGetValue(key, out var token))
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"SaveFile.es3\". Use Load<T>(key, defaultValue) if you want to return a default value if the key does not exist.");
        return token.ToObject<T>(_serializer);
    }

    public static T Load<T>(string key, T defaultValue) => KeyExists(key) ? Load<T>(key) : defaultValue;

    public static bool KeyExists(string key) => Values.ContainsKey(key);

    public static void DeleteKey(string key)
    {
        if (Values.Remove(key)) File.WriteAllText(FilePath, Values.ToString());
    }
}
