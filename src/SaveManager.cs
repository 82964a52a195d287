using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Keeps the save slots: Current is the profile of a slot (slotName.sav), CurrentRun the run in
/// progress (slotName + "TMP"), both SaveData files in SaveData.CommonPath. Save writes copies of
/// them in the background: OnSaveBegin is raised at once, OnSaveEnd on the main thread once
/// HandleSaveComplete sees the write done.
/// </summary>
public static class SaveManager
{
    public enum ESaveState
    {
        None,
        Saving,
        SaveComplete
    }

    public const string defaultSlotName = "SLOT1";

    /// <summary>Layout of the run save: 0 kept one player's keys, 1 keys every player by index.</summary>
    public static readonly int SaveVersion = 1;

    private const string RunSuffix = "TMP";
    private const int BackupCount = 20;

    public static SaveData Current { get; private set; }
    public static SaveData CurrentRun { get; private set; }

    public static event Action OnSaveBegin;
    public static event Action OnSaveEnd;

    private static volatile ESaveState isSaving = ESaveState.None;
    public static ESaveState IsSaving => isSaving;

    private static readonly object saveLock = new object();
    private static Task saveTask = Task.CompletedTask;
    private static int pendingSaves;

    /// <summary>Loads the profile of a slot; false when it has no readable file (nor backup).</summary>
    public static bool Load(string slotName)
    {
        WaitForPendingSaves();
        Current = new SaveData(true, SaveData.Extension, BackupCount);
        bool loaded = Current.Load(slotName);
        if (loaded && MainFileReads(Current))
        {
            // The last good profile is kept among the rolling backups; a profile that came from a backup leaves the
            // damaged main file out of them.
            Current.CreateBackup();
        }
        return loaded;
    }

    /// <summary>Whether the data's own file reads (a load may have taken it from a backup instead).</summary>
    private static bool MainFileReads(SaveData data)
    {
        try
        {
            return new SaveData(data.useEncryption, SaveData.Extension, 0).LoadFromString(File.ReadAllText(data.BindedPath));
        }
        catch (IOException)
        {
            return false;
        }
    }

    public static bool LoadTMP(string slotName)
    {
        WaitForPendingSaves();
        CurrentRun = new SaveData(true, SaveData.Extension, BackupCount);
        return CurrentRun.Load(slotName + RunSuffix);
    }

    /// <summary>Starts an empty profile in the slot and writes it.</summary>
    public static void CreateNew(string slotName)
    {
        WaitForPendingSaves();
        Current = new SaveData(true, SaveData.Extension, BackupCount);
        Current.CreateNew(slotName);
    }

    /// <summary>Starts an empty run for the slot and writes it.</summary>
    public static void CreateNewTMP(string slotName)
    {
        WaitForPendingSaves();
        CurrentRun = new SaveData(true, SaveData.Extension, BackupCount);
        CurrentRun.CreateNew(slotName + RunSuffix);
    }

    /// <summary>
    /// Writes the profile and/or the run in the background, from copies taken now, so later
    /// changes do not leak into this write.
    /// </summary>
    public static void Save(bool saveProfile = true, bool saveRun = true)
    {
        SaveData profile = saveProfile && Current != null ? Current.Copy() : null;
        SaveData run = saveRun && CurrentRun != null ? CurrentRun.Copy() : null;
        if (profile == null && run == null)
        {
            return;
        }

        OnSaveBegin?.Invoke();
        lock (saveLock)
        {
            pendingSaves++;
            isSaving = ESaveState.Saving;
            saveTask = saveTask.ContinueWith(_ =>
            {
                try
                {
                    profile?.Save();
                    run?.Save();
                }
                catch (Exception e)
                {
                    Debug.LogError("세이브 실패: " + e.Message);
                }
                lock (saveLock)
                {
                    pendingSaves--;
                    if (pendingSaves == 0)
                    {
                        isSaving = ESaveState.SaveComplete;
                    }
                }
            }, TaskScheduler.Default);
        }
    }

    private static void WaitForPendingSaves()
    {
        Task pending;
        lock (saveLock)
        {
            pending = saveTask;
        }
        pending.Wait();
    }

    /// <summary>Called on the main thread once IsSaving is SaveComplete: raises OnSaveEnd.</summary>
    public static void HandleSaveComplete()
    {
        lock (saveLock)
        {
            if (isSaving != ESaveState.SaveComplete)
            {
                return;
            }
            isSaving = ESaveState.None;
        }
        OnSaveEnd?.Invoke();
    }

    /// <summary>Deletes a save file of the common folder (fileName without extension), and its backups when asked.</summary>
    public static void DeleteFile(string fileName, bool includeBackups = false)
    {
        // A write still running could bring the file back after it is deleted.
        WaitForPendingSaves();
        try
        {
            string path = Path.Combine(SaveData.CommonPath, fileName + SaveData.Extension);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (includeBackups && Directory.Exists(SaveData.CommonPath))
            {
                foreach (string backup in Directory.GetFiles(SaveData.CommonPath, fileName + "backup_*" + SaveData.Extension))
                {
                    File.Delete(backup);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"{fileName} 삭제 실패: {e.Message}");
        }
    }
}
