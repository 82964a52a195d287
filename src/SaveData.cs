/*
 * Keeps a string-keyed dictionary of values in memory and persists it as XML from XmlSerializer,
 * optionally AES-encrypted and Base64-encoded. Load or CreateNew binds an instance to a file under
 * the Saved Games folder in My Documents. Save writes there through a temporary file and, when
 * enabled, to Steam remote storage. Values are stored as object, so each save records the
 * assembly-qualified names of non-primitive value types, and every load reads them back first so
 * the serializer can rebuild the values. A failed load clears the data and tries timestamped
 * backups, newest first; CreateBackup makes these backups and prunes old ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// 저장 데이터의 클래스
/// </summary>
public class SaveData : ISaveData
{
    /// <summary>
    /// Its UTF-8 bytes are the AES key, so its length must stay at 16, 24 or 32 bytes, and files
    /// written with it can be read back only with the same key.
    /// </summary>
    private const string EK = "SAVE_KEY_16CHARS";
    /// <summary>
    /// Exists, CreateBackup and the backup file pattern use this fixed extension, not the
    /// per-instance extension field that Load and Save use.
    /// </summary>
    public const string Extension = ".sav";
    public bool useEncryption;

    [Serializable]
    public class DataContainer
    {
        public Field[] fields;
        /// <summary>
        /// Assembly-qualified type names, read back before deserialization to build the
        /// serializer's extra types.
        /// </summary>
        public string[] serializedTypes;
    }

    [Serializable]
    public class Field
    {
        public string key;
        /// <summary>
        /// Typed as object, so XmlSerializer can rebuild it only when the runtime type is known to
        /// it, which is why non-primitive types are listed separately.
        /// </summary>
        public object value;

        public Field()
        {
        }

        public Field(string key, object value)
        {
            this.key = key;
            this.value = value;
        }
    }

    public static bool Exists(string fileName) => File.Exists(Path.Combine(CommonPath, fileName + Extension));

    // Common SavedGame folder path in the user documents folder.
    public static string CommonPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Saved Games", "Sephiria");

    // Binded Path
    public string BindedPath => bindedPath;

    public SaveData Copy()
    {
        var result = new SaveData(useEncryption, extension, backupCount);
        result.enableSave = enableSave;
        result.bindedPath = bindedPath;
        result.BindedFileName = BindedFileName;
        result.version = version;
        result.enableCloudSave = enableCloudSave;
        // Values are copied by reference, so a mutable object stored as a value is shared with the
        // copy; the binding, version and flags are copied too.
        foreach (var pair in bakedData)
        {
            if (pair.Value == null)
            {
                result.bakedData[pair.Key] = null;
            }
            else
            {
                result.bakedData[pair.Key] = pair.Value;
            }
        }
        
        return result;
    }

    public IEnumerable<KeyValuePair<string, object>> BakedData => bakedData;

    public object this[string idx]
    {
        // The getter throws KeyNotFoundException for an absent key; HasKey or a typed getter with
        // a fallback avoids this.
        get => bakedData[idx];
        set => bakedData[idx] = value;
    }

    // Save data
    public bool enableSave = true;
    string bindedPath = "";
    public string BindedFileName { get; private set; } = "";
    public string version = "";
    public string extension = "";
    public bool enableCloudSave = true;
    /// <summary>
    /// Number of timestamped backups ManageBackups keeps for this file name.
    /// </summary>
    private int backupCount = 20;

    private Dictionary<string, object> bakedData = new Dictionary<string, object>();

    public SaveData(bool useEncryption, string extName = ".sav", int backupCount = 20)
    {
        this.useEncryption = useEncryption;
        extension = extName;
        this.backupCount = backupCount;
    }

    public bool Load(string fileName)
    {
        BindedFileName = fileName;
        // The version field becomes the running app version, while the file's stored Version entry
        // is loaded into the data like any other key.
        version = Application.version;
        bindedPath = Path.Combine(CommonPath, BindedFileName + extension);

        // Entries read from the file are merged over what the dictionary already holds; it is not
        // cleared first unless loading fails.
        return Load();
    }

    public void CreateNew(string fileName)
    {
        BindedFileName = fileName;
        version = Application.version;
        bindedPath = Path.Combine(CommonPath, BindedFileName + extension);
        // Writes the file at once, with any entries already set plus Version and SaveDate.
        Save();
    }

    string EncryptString(string plainText)
    {
        // Null or empty text passes through unchanged, both here and in DecryptString.
        if (string.IsNullOrEmpty(plainText)) return plainText;

        byte[] ivBytes = new byte[16];
        byte[] encrypted;

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Encoding.UTF8.GetBytes(EK);
            aesAlg.IV = ivBytes;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                // Disposing the writer also closes the CryptoStream, which flushes the final
                // padded block; reading the MemoryStream before that would lose it, and ToArray
                // still works on the closed MemoryStream.
                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                }
                encrypted = msEncrypt.ToArray();
            }
        }

        return Convert.ToBase64String(encrypted);
    }

    string DecryptString(string cipherText)
    {
        if (string.IsNullOrEmpty(cipherText)) return cipherText;

        byte[] ivBytes = new byte[16];
        // Input that is not Base64 throws FormatException here; the loading methods catch
        // exceptions from this method.
        byte[] buffer = Convert.FromBase64String(cipherText);

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Encoding.UTF8.GetBytes(EK);
            aesAlg.IV = ivBytes;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(buffer))
            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                return srDecrypt.ReadToEnd();
        }
    }

    public bool LoadFromString(string data)
    {
        try
        {
            if (useEncryption) data = DecryptString(data);
            List<Type> serializedTypes = new List<Type>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(data);
            // ChildNodes[0] is the XML declaration the serializer writes, so index 1 is the
            // DataContainer root, and its serializedTypes element holds one type name per child.
            var initializeTypes = doc.ChildNodes[1]["serializedTypes"];
            foreach (XmlNode node in initializeTypes.ChildNodes)
            {
                // Type.GetType can resolve types from other assemblies only because Save stores
                // assembly-qualified names; a name it cannot resolve yields null.
                serializedTypes.Add(Type.GetType(node.InnerXml));
            }

            using (StringReader reader = new StringReader(data))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataContainer), serializedTypes.ToArray());
                var container = (DataContainer)serializer.Deserialize(XmlReader.Create(reader,
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                foreach (var field in container.fields)
                {
                    bakedData[field.key] = field.value;
                }
            }
        }
        catch
        {
            // Any failure leaves the dictionary empty, including entries that were there before
            // the call, and returns false instead of throwing.
            bakedData.Clear();
            Debug.LogWarning("데이터로부터 생성 실패");
            return false;
        }

        return true;
    }

    private bool Load()
    {
        Debug.Log("세이브 파일 로드 시도 " + BindedPath);

        // Reachable only when no name has been bound, since Load(string) and CreateNew set the
        // name first.
        if (BindedFileName == "")
        {
            Debug.LogError("바인드되지 않아 불러올 수 없음");
            return false;
        }

        try
        {
            string text;
            List<Type> serializedTypes;
            using (var reader = new StreamReader(BindedPath))
            {
                text = reader.ReadToEnd();
            }

            if (useEncryption)
            {
                text = DecryptString(text);
            }

            serializedTypes = new List<Type>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(text);
            var initializeTypes = doc.ChildNodes[1]["serializedTypes"];
            foreach (XmlNode node in initializeTypes.ChildNodes)
            {
                serializedTypes.Add(Type.GetType(node.InnerXml));
            }

            using (StringReader reader = new StringReader(text))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataContainer), serializedTypes.ToArray());
                var container = (DataContainer)serializer.Deserialize(XmlReader.Create(reader,
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                foreach (var field in container.fields)
                {
                    bakedData[field.key] = field.value;
                }
            }

            Debug.Log("일반 세이브 파일 로드 작업 성공");
        }
        catch (Exception e)
        {
            // Clearing drops any partly read state before the backups are tried.
            bakedData.Clear();
            Debug.LogWarning(BindedPath + " 불러오기 실패: " + e.Message);
            
            return AttemptLoadFromBackup();
        }

        Debug.Log("세이브 파일 로드 완료");
        return true;
    }
    
    private bool AttemptLoadFromBackup()
    {
        try
        {
            Debug.Log("백업파일 로드 시도 : " + BindedFileName + "backup_*.sav");
            // Matches BindedFileName followed by backup_ and the .sav extension, newest creation
            // time first; the first file that parses is loaded and older ones are not read.
            var backupFiles = new DirectoryInfo(CommonPath).GetFiles(BindedFileName + "backup_*.sav")
                .OrderByDescending(f => f.CreationTime).ToArray();
            foreach (var backupFile in backupFiles)
            {
                try
                {
                    Debug.LogWarning("백업 파일명 : " + backupFile.FullName);
                    string text;
                    List<Type> serializedTypes;
                    using (var reader = new StreamReader(backupFile.FullName))
                    {
                        text = reader.ReadToEnd();
                    }

                    if (useEncryption)
                    {
                        text = DecryptString(text);
                    }

                    serializedTypes = new List<Type>();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(text);
                    var initializeTypes = doc.ChildNodes[1]["serializedTypes"];
                    foreach (XmlNode node in initializeTypes.ChildNodes)
                    {
                        serializedTypes.Add(Type.GetType(node.InnerXml));
                    }

                    using (StringReader reader = new StringReader(text))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DataContainer), serializedTypes.ToArray());
                        var container = (DataContainer)serializer.Deserialize(XmlReader.Create(reader,
                            new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                        foreach (var field in container.fields)
                        {
                            bakedData[field.key] = field.value;
                        }
                    }

                    Debug.Log("백업 파일로부터 로딩 성공: " + backupFile.Name);
                    return true;
                }
                catch (Exception ex)
                {
                    // A bad backup is only logged, so the next older one is tried.
                    Debug.LogWarning("백업 파일 로드 과정에서 오류 발생 " + backupFile.Name + ": " + ex.Message);
                }
            }

            Debug.LogError("Failed to load game from any backup. Starting a new game.");
        }
        catch (Exception ex)
        {
            // Reached when listing the folder fails, for example when it does not exist.
            Debug.LogError("Error attempting to load from backup: " + ex.Message);
        }

        return false;
    }

    public void Save() => Save(BindedPath);

    public void Save(string path)
    {
        // With enableSave off nothing is written to disk or cloud, and Version and SaveDate are
        // not stamped.
        if (!enableSave) return;
        CreateCommonDirectory();
        bakedData["Version"] = version;
        bakedData["SaveDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // 데이터 직렬화
        List<Type> serializedTypes = new List<Type>();
        List<string> serializeCalls = new List<string>();
        List<Field> fields = new List<Field>();
        foreach (var key in bakedData.Keys)
        {
            var obj = bakedData[key];
            var objType = obj?.GetType();
            // Primitives such as int, bool and float need no extra type, but string is not
            // primitive, so System.String is always listed because Version and SaveDate are
            // strings; null values are written without a type.
            if (objType != null && !objType.IsPrimitive && !serializedTypes.Contains(objType))
            {
                serializedTypes.Add(objType);
                serializeCalls.Add(objType.AssemblyQualifiedName);
            }

            fields.Add(new Field(key, obj));
        }

        DataContainer container = new DataContainer()
            { fields = fields.ToArray(), serializedTypes = serializeCalls.ToArray() };

        string serializedData;
        using (var writer = new StringWriter())
        {
            var serializer = new XmlSerializer(typeof(DataContainer), serializedTypes.ToArray());
            serializer.Serialize(writer, container);
            serializedData = writer.ToString();
        }

        if (useEncryption)
        {
            serializedData = EncryptString(serializedData);
        }

        // The text goes to a sibling file with ing appended, for example Options.xml becomes
        // Options.xmling, and replaces the target only after the write returns, so a failed write
        // leaves the old file in place.
        string tempPath = path + "ing";
        try
        {
            File.WriteAllText(tempPath, serializedData);
            if (File.Exists(tempPath))
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(tempPath, path);
                Debug.Log($"세이브 파일 저장IO 완료: {path}");
            }
        }
        catch (Exception e)
        {
            // IO errors are logged, not thrown, and the cloud upload below still runs.
            Debug.LogError($"세이브 파일 저장IO 실패: {e.Message}");
        }
            
        // Uploading needs cloud save enabled, a SteamManager object, an initialized Steamworks API
        // and remote storage enabled; the cloud file is named by file name plus extension, with no
        // folder.
        if (enableCloudSave && SingletonObject.Find("SteamManager") && HeathenEngineering.SteamworksIntegration.API.App
                .Initialized && HeathenEngineering.SteamworksIntegration.API.RemoteStorage.Client.IsEnabled)
        {
            // Uploads the same text that was written to disk, so it is encrypted when
            // useEncryption is on.
            if (HeathenEngineering.SteamworksIntegration.API.RemoteStorage.Client.FileWrite(
                    BindedFileName + extension, serializedData, Encoding.UTF8))
            {
                Debug.Log($"{BindedFileName + extension} 클라우드에 저장 성공");
            }
            else
            {
                Debug.Log($"{BindedFileName + extension} 클라우드에 저장 실패");
            }
        }
    }

    public void CreateBackup()
    {
        Debug.Log(BindedFileName + " 백업");
        try
        {
            // The timestamp has one-second resolution, so a second backup within the same second
            // overwrites the first, because File.Copy is called with overwrite true.
            string backupFileName = $"{BindedFileName}backup_{DateTime.Now:yyyyMMdd_HHmmss}" + Extension;
            
            string backupFilePath = Path.Combine(CommonPath, backupFileName);
            // Copies the file named with the fixed .sav extension, which is not the bound path
            // when extension holds something else.
            File.Copy(Path.Combine(CommonPath, BindedFileName + Extension), backupFilePath, true);
            Debug.Log("백업 생성됨: " + backupFileName);
            ManageBackups(BindedFileName, backupCount);
            
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Failed to create backup: " + ex.Message);
        }
    }

    private static void ManageBackups(string fileName, int backupCount)
    {
        Debug.Log("오래된 백업 관리");
        var backupFiles = new DirectoryInfo(CommonPath).GetFiles(fileName + "backup_*.sav")
            .OrderByDescending(f => f.CreationTime).ToList();

        if (backupFiles.Count > backupCount)
        {
            // Keeps the backupCount newest files by creation time; for example, with 23 files and
            // a count of 20, Skip(20) leaves the 3 oldest to delete.
            foreach (var oldBackup in backupFiles.Skip(backupCount))
            {
                oldBackup.Delete();
                Debug.Log("Deleted old backup: " + oldBackup.Name);
            }
        }
    }

    public bool HasKey(string key) => bakedData.ContainsKey(key);

    public string GetString(string key, string fallback = "")
    {
        // The typed getters unbox with an exact-type cast, so a value stored by SetInt and read
        // with GetLong or GetFloat throws InvalidCastException; the fallback is used only when the
        // key is absent.
        if (HasKey(key)) return (string)bakedData[key];
        else return fallback;
    }

    public int GetInt(string key, int fallback = 0)
    {
        if (HasKey(key)) return (int)bakedData[key];
        else return fallback;
    }

    public long GetLong(string key, long fallback)
    {
        if (HasKey(key)) return (long)bakedData[key];
        else return fallback;
    }

    public float GetFloat(string key, float fallback = 0f)
    {
        if (HasKey(key)) return (float)bakedData[key];
        else return fallback;
    }

    public bool GetBool(string key, bool fallback = false)
    {
        if (HasKey(key)) return (bool)bakedData[key];
        else return fallback;
    }

    [Obsolete("GetValue 싹다 바꿔! (GetInt, GetFloat, GetString 등 명시 함수로)")]
    public T GetValue<T>(string key, T defaultValue)
    {
        if (HasKey(key)) return (T)bakedData[key];
        return defaultValue;
    }

    private static void CreateCommonDirectory()
    {
        if (Directory.Exists(CommonPath)) return;
        // CreateDirectory also creates any missing parent folders such as Saved Games.
        Directory.CreateDirectory(CommonPath);
    }

    /// <summary>
    /// Setters change only memory; nothing reaches disk until Save.
    /// </summary>
    public void SetFloat(string key, float value) => bakedData[key] = value;
    public void SetInt(string key, int value) => bakedData[key] = value;
    public void SetLong(string key, long value) => bakedData[key] = value;
    public void SetString(string key, string value) => bakedData[key] = value;
    public void SetBool(string key, bool value) => bakedData[key] = value;

    public bool ContainsKey(string key) => bakedData.ContainsKey(key);
}
