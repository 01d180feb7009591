/*
 * Keeps player preferences for WebGL builds in an in-memory dictionary and mirrors it to browser
 * localStorage under the product name. The constructor creates a hidden GameObject with a
 * WebGLComms component, which runs JavaScript that, when stored data exists, sends it back through
 * SendMessage to LoadData and then Load. Ints are stored as floats, and each accepted Set
 * serializes the whole dictionary to JSON and writes it out. Deletions only mark the data dirty
 * and need an explicit Save.
 */
using UnityEngine;
using System;
using JsonFx.Json;
using System.Collections.Generic;

public class PMPlayerPrefsWebGL : PMPlayerPrefs.IPlayerPrefs
{
    private WebGLComms commsInstance = null;

    private PMPrefsDB _db = new PMPrefsDB();

    /// <summary>
    /// Starts true, so the first Save writes even before any change.
    /// </summary>
    private bool _dirty = true;

    public PMPlayerPrefsWebGL()
    {
        GetComms();
        commsInstance.GetData(this);
    }

    private void GetComms()
    {
        // Unity's == reports destroyed objects as null, so a destroyed proxy is replaced with a
        // new one.
        if (commsInstance == null || commsInstance.gameObject == null)
        {
            GameObject go = new GameObject("_PlayerPrefsProxy");
            commsInstance = go.AddComponent<WebGLComms>();
        }
    }

    ~PMPlayerPrefsWebGL()
    {
        Save();
    }

    public void Load(string prefsData)
    {
        PMPrefsDB loadedDB = JsonFx.Json.JsonReader.Deserialize<PMPrefsDB>(prefsData);
        foreach (KeyValuePair<string, object> item in loadedDB)
        {
            // Non-string JSON values become floats, so later Get<float> casts succeed; a stored 3
            // becomes 3f.
            if(item.Value.GetType() == typeof(string))
                _db.Add(item.Key,item.Value);
            else
                _db.Add(item.Key,Convert.ChangeType(item.Value,typeof(float)));
        }
    }

    void Set<T>(string key, T value)
    {
        if (value == null)
        {
            return;
        }
        try
        {
            if (_db.ContainsKey(key))
                _db[key] = value;
            else
                _db.Add(key, value);
            _dirty = true;
            // Saving after every Set keeps localStorage in step with memory.
            Save();
        }
        catch (Exception e)
        {
            Debug.LogError("set " + key + ": " + e.Message);
        }
    }

    T Get<T>(string key, T defaultValue)
    {
        try
        {
            if(_db.ContainsKey(key))
                return (T)_db[key];
            if (defaultValue == null)
                return defaultValue;
            // A missing key gets its default stored in memory without marking the data dirty.
            _db.Add(key, defaultValue);
        }
        catch (Exception e)
        {
            Debug.LogError("get " + key + ": " + e.Message);
        }
        return defaultValue;
    }

    public void SetInt(string key, int value)
    {
        Set(key, (float)value);
    }

    public void SetFloat(string key, float value)
    {
        Set(key, value);
    }

    public void SetString(string key, string value)
    {
        Set(key, value);
    }

    public int GetInt(string key, int defaultValue)
    {
        // The cast truncates, so a stored 2.7f gives 2.
        return (int)Get(key, (float)defaultValue);
    }

    public float GetFloat(string key, float defaultValue)
    {
        return Get(key, defaultValue);
    }

    public string GetString(string key, string defaultValue)
    {
        return Get(key, defaultValue);
    }

    public bool HasKey(string key)
    {
        return _db.ContainsKey(key);
    }

    public void DeleteKey(string key)
    {
        _db.Remove(key);
        _dirty = true;
    }

    public void DeleteAll()
    {
        _db.Clear();
        _dirty = true;
    }

    public void Save()
    {
        if (!_dirty)
        {
            return;
        }
        GetComms();
        commsInstance.SaveData(JsonFx.Json.JsonWriter.Serialize(_db));
        _dirty = false;
    }

    public class WebGLComms: MonoBehaviour
    {
        private string productName;

        private PMPlayerPrefsWebGL instance;

        /// <summary>
        /// $objName is the proxy's GameObject name, so SendMessage reaches LoadData on this
        /// component.
        /// </summary>
        private static string loadPrefs = "if (localStorage.getItem('$productName')) SendMessage('$objName', 'LoadData', localStorage.getItem('$productName'))";

        private static string savePrefs = "localStorage.setItem('$productName', '$data')";

        private static string EscapeJs(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslashes are escaped first so the ones added later are not doubled, and the
            // result fits inside single-quoted JavaScript strings.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private void GetProductName()
        {
            if (string.IsNullOrEmpty(productName))
            {
                productName = Application.productName;
            }
        }

        public void GetData(PMPlayerPrefsWebGL prefsInstance)
        {
            this.instance = prefsInstance;
            GetProductName();
            Application.ExternalEval(loadPrefs.Replace("$objName", EscapeJs(gameObject.name)).Replace("$productName", EscapeJs(productName)));
        }

        public void LoadData(string prefsData)
        {
            instance.Load(prefsData);
        }

        public void SaveData(string prefsData)
        {
            GetProductName();
            Application.ExternalEval(savePrefs.Replace("$productName", EscapeJs(productName)).Replace("$data", EscapeJs(prefsData)));
        }
    }

    /// <summary>
    /// A plain Dictionary subtype that JsonFx can serialize and deserialize directly.
    /// </summary>
    public class PMPrefsDB : Dictionary<string,object>
    {

    }
}
