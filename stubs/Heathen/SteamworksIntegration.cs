// Stand-in for Heathen's Steamworks Integration (HeathenEngineering.SteamworksIntegration, .API, .UI): no Steam
// client runs here. The API counts as initialized only when an app id is configured (see the Steamworks stand-in);
// the only user is a local default one (another user's lobby or entry comes only from a test's own call), there are
// no friends, lobby searches find none, a created lobby exists only in this process, achievements and cloud files are
// kept in memory only, workshop queries return nothing and uploads fail. No purchase or ownership check answers "owned".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

namespace HeathenEngineering.SteamworksIntegration
{
    public enum OverlayDialog { Friends }

    public struct AppData : IEquatable<AppData>
    {
        public AppId_t appId;

        public static implicit operator AppData(uint id) => new AppData { appId = new AppId_t(id) };

        public bool Equals(AppData other) => appId.m_AppId == other.appId.m_AppId;
        public override bool Equals(object obj) => obj is AppData other && Equals(other);
        public override int GetHashCode() => appId.m_AppId.GetHashCode();
        public override string ToString() => appId.ToString();

        public static bool operator ==(AppData a, AppData b) => a.Equals(b);
        public static bool operator !=(AppData a, AppData b) => !a.Equals(b);
    }

    /// <summary>A Steam user. The only one known here is Me, the local default user.</summary>
    public struct UserData : IEquatable<UserData>
    {
        // Account 1 in the public universe: the local default user's Steam id.
        static readonly UserData me = new UserData { id = new CSteamID(76561197960265728UL + 1UL) };

        public CSteamID id;

        public static UserData Me => me;

        public static UserData Get(ulong id) => new UserData { id = new CSteamID(id) };

        public ulong SteamId => id.m_SteamID;

        /// <summary>The persona name: the local account's user name for Me.</summary>
        public string Name => id == me.id ? Environment.UserName : id.ToString();

        /// <summary>With no friends list there are no nicknames, so this is the persona name.</summary>
        public string Nickname => Name;

        /// <summary>There are no avatar images without the client: the callback gets none.</summary>
        public void LoadAvatar(Action<Texture2D> callback)
        {
            callback?.Invoke(null);
        }

        public bool Equals(UserData other) => id == other.id;
        public override bool Equals(object obj) => obj is UserData other && Equals(other);
        public override int GetHashCode() => id.GetHashCode();
        public override string ToString() => id.ToString();

        public static bool operator ==(UserData a, UserData b) => a.id == b.id;
        public static bool operator !=(UserData a, UserData b) => a.id != b.id;
    }

    public struct LobbyMemberData
    {
        public LobbyData lobby;
        public UserData user;

        /// <summary>The owner removes this member from the lobby.</summary>
        public void Kick() => lobby.KickMember(user);
    }

    public struct LobbyGameServer
    {
        public CSteamID id;
    }

    public struct LobbyDataUpdateEventData
    {
        public LobbyData lobby;
    }

    public struct UserLobbyLeaveData
    {
        public UserData user;
    }

    /// <summary>A lobby by id; the lobby itself lives in this process only (see Lobbies).</summary>
    public struct LobbyData : IEquatable<LobbyData>
    {
        internal sealed class State
        {
            public UserData owner;
            public readonly List<UserData> members = new List<UserData>();
            public ELobbyType type = ELobbyType.k_ELobbyTypePrivate;
            public int maxMembers = 4;
            public CSteamID gameServer;
            public readonly Dictionary<string, string> metadata = new Dictionary<string, string>();
        }

        static ulong nextId = 1;
        internal static readonly Dictionary<ulong, State> Lobbies = new Dictionary<ulong, State>();

        public CSteamID SteamId;

        /// <summary>A lobby by its id written as text (the room code); an invalid id gives an invalid lobby.</summary>
        public static LobbyData Get(string id) => ulong.TryParse(id, out ulong value) ? new LobbyData { SteamId = new CSteamID(value) } : default;

        public static implicit operator LobbyData(string id) => Get(id);

        internal static LobbyData CreateLocal(UserData owner)
        {
            var state = new State { owner = owner };
            state.members.Add(owner);
            var lobby = new LobbyData { SteamId = new CSteamID(nextId++) };
            Lobbies[lobby.SteamId.m_SteamID] = state;
            return lobby;
        }

        /// <summary>
        /// A lobby another Steam user made, with the data its owner wrote (ownerWrites), as a room code finds it. No other
        /// user reaches this process: only a test's own call makes one.
        /// </summary>
        public static LobbyData OtherUsersLobby(UserData owner, Action<LobbyData> ownerWrites)
        {
            LobbyData lobby = CreateLocal(UserData.Me);
            ownerWrites?.Invoke(lobby);
            lobby.Data.owner = owner;
            lobby.Data.members.Clear();
            lobby.Data.members.Add(owner);
            return lobby;
        }

        /// <summary>
        /// Another Steam user enters the lobby if it has room; the managers in it hear it. No other user reaches this
        /// process: only a test's own call does this.
        /// </summary>
        public void OtherUserJoins(UserData user)
        {
            State s = Data;
            if (s == null || s.members.Contains(user) || s.members.Count >= s.maxMembers) return;
            s.members.Add(user);
            LobbyManager.RaiseUserJoined(this, user);
        }

        State Data => Lobbies.TryGetValue(SteamId.m_SteamID, out State s) ? s : null;

        /// <summary>True for a lobby that exists (in this process).</summary>
        public bool IsValid => Data != null;

        public string this[string key]
        {
            get => Data != null && Data.metadata.TryGetValue(key, out string v) ? v : string.Empty;
            set
            {
                if (Data == null || !IsOwner) return;
                Data.metadata[key] = value;
                API.Matchmaking.Client.RaiseLobbyDataUpdate(this);
            }
        }

        public string Name { get => this["name"]; set => this["name"] = value; }

        public string GameVersion { get => this["z_gameVersion"]; set => this["z_gameVersion"] = value; }

        public ELobbyType Type
        {
            get => Data?.type ?? ELobbyType.k_ELobbyTypePrivate;
            set { if (Data != null && IsOwner) { Data.type = value; API.Matchmaking.Client.RaiseLobbyDataUpdate(this); } }
        }

        public int MaxMembers
        {
            get => Data?.maxMembers ?? 0;
            set { if (Data != null && IsOwner) { Data.maxMembers = value; API.Matchmaking.Client.RaiseLobbyDataUpdate(this); } }
        }

        public int MemberCount => Data?.members.Count ?? 0;

        public LobbyMemberData Owner => new LobbyMemberData { lobby = this, user = Data?.owner ?? default };

        public bool IsOwner => Data != null && Data.owner == UserData.Me;

        public LobbyMemberData[] Members
        {
            get
            {
                LobbyData self = this;
                return Data?.members.Select(u => new LobbyMemberData { lobby = self, user = u }).ToArray() ?? Array.Empty<LobbyMemberData>();
            }
        }

        public LobbyGameServer GameServer => new LobbyGameServer { id = Data?.gameServer ?? default };

        public void SetGameServer(CSteamID gameServerId)
        {
            if (Data == null || !IsOwner) return;
            Data.gameServer = gameServerId;
            API.Matchmaking.Client.RaiseLobbyDataUpdate(this);
        }

        /// <summary>Asks for the lobby's data; the answer comes as a lobby data update when the lobby exists.</summary>
        public void RequestData()
        {
            if (Data != null) API.Matchmaking.Client.RaiseLobbyDataUpdate(this);
        }

        /// <summary>The owner removes a member; the managers in that lobby hear that the user left.</summary>
        public void KickMember(UserData user)
        {
            if (Data == null || !IsOwner || user == Data.owner || !Data.members.Remove(user)) return;
            LobbyManager.RaiseUserLeft(this, user);
        }

        internal void RemoveMember(UserData user)
        {
            State s = Data;
            if (s == null) return;
            s.members.Remove(user);
            if (s.members.Count == 0) Lobbies.Remove(SteamId.m_SteamID);
            else if (s.owner == user) s.owner = s.members[0];
        }

        public bool Equals(LobbyData other) => SteamId == other.SteamId;
        public override bool Equals(object obj) => obj is LobbyData other && Equals(other);
        public override int GetHashCode() => SteamId.GetHashCode();
        public override string ToString() => SteamId.ToString();

        public static bool operator ==(LobbyData a, LobbyData b) => a.SteamId == b.SteamId;
        public static bool operator !=(LobbyData a, LobbyData b) => a.SteamId != b.SteamId;
    }

    [Serializable]
    public class SearchArguments
    {
        public ELobbyDistanceFilter distance = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault;
    }

    /// <summary>Creates, joins, searches and leaves lobbies for the local user, and reports each through its events.</summary>
    public class LobbyManager : MonoBehaviour
    {
        static readonly List<LobbyManager> managers = new List<LobbyManager>();

        public SearchArguments searchArguments = new SearchArguments();

        public UnityEvent<LobbyData> evtCreated = new UnityEvent<LobbyData>();
        public UnityEvent<EResult> evtCreateFailed = new UnityEvent<EResult>();
        public UnityEvent<LobbyData> evtEnterSuccess = new UnityEvent<LobbyData>();
        public UnityEvent<LobbyData[]> evtFound = new UnityEvent<LobbyData[]>();
        public UnityEvent<LobbyDataUpdateEventData> evtDataUpdated = new UnityEvent<LobbyDataUpdateEventData>();
        public UnityEvent<UserData> evtUserJoined = new UnityEvent<UserData>();
        public UnityEvent<UserLobbyLeaveData> evtUserLeft = new UnityEvent<UserLobbyLeaveData>();
        public UnityEvent evtLeave = new UnityEvent();

        LobbyData lobby;

        public LobbyData Lobby => lobby;

        public bool HasLobby => lobby.IsValid;

        public bool IsPlayerOwner => HasLobby && lobby.IsOwner;

        public LobbyMemberData[] Members => HasLobby ? lobby.Members : Array.Empty<LobbyMemberData>();

        void OnEnable()
        {
            managers.Add(this);
        }

        void OnDisable()
        {
            managers.Remove(this);
        }

        internal static void RaiseDataUpdated(LobbyDataUpdateEventData data)
        {
            foreach (LobbyManager m in managers.ToArray())
                if (m.lobby == data.lobby) m.evtDataUpdated.Invoke(data);
        }

        internal static void RaiseUserJoined(LobbyData lobby, UserData user)
        {
            foreach (LobbyManager m in managers.ToArray())
                if (m.lobby == lobby) m.evtUserJoined.Invoke(user);
        }

        internal static void RaiseUserLeft(LobbyData lobby, UserData user)
        {
            foreach (LobbyManager m in managers.ToArray())
                if (m.lobby == lobby) m.evtUserLeft.Invoke(new UserLobbyLeaveData { user = user });
        }

        /// <summary>Makes a new lobby owned by the local user (leaving the current one first); fails when the API is not up.</summary>
        public void Create()
        {
            if (!SteamState.Initialized)
            {
                evtCreateFailed.Invoke(EResult.k_EResultNoConnection);
                return;
            }
            if (HasLobby) Leave();
            lobby = LobbyData.CreateLocal(UserData.Me);
            evtCreated.Invoke(lobby);
        }

        /// <summary>No other lobbies can be seen without Steam: the search finds none.</summary>
        public void Search(int maxResults)
        {
            evtFound.Invoke(Array.Empty<LobbyData>());
        }

        /// <summary>Enters a lobby of this process that has room; others cannot be reached.</summary>
        public void Join(LobbyData target)
        {
            if (!target.IsValid)
            {
                Debug.LogWarning("Lobby " + target + " could not be entered: no such lobby here.");
                return;
            }
            var state = LobbyData.Lobbies[target.SteamId.m_SteamID];
            if (!state.members.Contains(UserData.Me))
            {
                if (state.members.Count >= state.maxMembers)
                {
                    Debug.LogWarning("Lobby " + target + " is full.");
                    return;
                }
                state.members.Add(UserData.Me);
                foreach (LobbyManager m in managers.ToArray())
                    if (m != this && m.lobby == target) m.evtUserJoined.Invoke(UserData.Me);
            }
            if (HasLobby && lobby != target) Leave();
            lobby = target;
            evtEnterSuccess.Invoke(lobby);
        }

        public void Leave()
        {
            if (!HasLobby) return;
            LobbyData left = lobby;
            lobby = default;
            left.RemoveMember(UserData.Me);
            evtLeave.Invoke();
        }
    }

    /// <summary>An achievement by API name; its state is kept in memory.</summary>
    public struct AchievementData
    {
        static readonly Dictionary<string, bool> achieved = new Dictionary<string, bool>();
        static readonly HashSet<string> unstored = new HashSet<string>();

        public string ApiName;

        public static implicit operator AchievementData(string apiName) => new AchievementData { ApiName = apiName };

        public bool IsAchieved
        {
            get => achieved.TryGetValue(ApiName, out bool v) && v;
            set
            {
                achieved[ApiName] = value;
                unstored.Add(ApiName);
            }
        }

        /// <summary>Commits the changed state; with no Steam server it stays in this process.</summary>
        public void Store()
        {
            unstored.Remove(ApiName);
        }
    }

    public class RemoteStorageFile
    {
        public string name;
        public byte[] Data;
    }

    public class WorkshopItem
    {
        public PublishedFileId_t FileId;
        public string Title;
        public string Description;
        public UserData Owner;
        public Texture2D previewImage;
        public bool IsInstalled;
        public DirectoryInfo FolderPath;

        /// <summary>Nothing can be downloaded without the client.</summary>
        public bool DownloadItem(bool highPriority) => false;
    }

    /// <summary>A workshop query; without Steam it always finds nothing.</summary>
    public class UgcQuery
    {
        public readonly List<WorkshopItem> ResultsList = new List<WorkshopItem>();
        bool returnMetadata;

        public static UgcQuery GetSubscribed() => new UgcQuery();

        public void SetReturnMetadata(bool value) => returnMetadata = value;

        public void Execute(Action<UgcQuery> callback)
        {
            ResultsList.Clear();
            callback?.Invoke(this);
        }
    }

    public struct WorkshopItemData
    {
        public AppData appId;
        public PublishedFileId_t publishedFileId;
        public string title;
        public string description;
        public string[] tags;
        public ERemoteStoragePublishedFileVisibility visibility;
        public DirectoryInfo content;
        public FileInfo preview;
    }

    public struct WorkshopItemDataCreateStatus
    {
        public bool hasError;
        public string errorMessage;
        public WorkshopItemData data;
    }
}

namespace HeathenEngineering.SteamworksIntegration.API
{
    public static class App
    {
        public static bool Initialized => SteamState.Initialized;

        public static AppData Id => SteamState.AppId;

        public static class Client
        {
            public static AppData Id => SteamState.AppId;
        }
    }

    public static class Overlay
    {
        public static class Client
        {
            /// <summary>The overlay is not available without the client: nothing opens.</summary>
            public static void Activate(OverlayDialog dialog)
            {
                Debug.LogWarning("Steam overlay is not available; not opening " + dialog);
            }

            public static void ActivateWebPage(string url)
            {
                Debug.LogWarning("Steam overlay is not available; not opening " + url);
            }
        }
    }

    public static class Matchmaking
    {
        public static class Client
        {
            public static UnityEvent<LobbyDataUpdateEventData> EventLobbyDataUpdate = new UnityEvent<LobbyDataUpdateEventData>();

            internal static void RaiseLobbyDataUpdate(LobbyData lobby)
            {
                var data = new LobbyDataUpdateEventData { lobby = lobby };
                EventLobbyDataUpdate.Invoke(data);
                LobbyManager.RaiseDataUpdated(data);
            }
        }
    }

    /// <summary>Steam Cloud: files are kept in memory for this run.</summary>
    public static class RemoteStorage
    {
        public static class Client
        {
            static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

            public static bool IsEnabled => App.Initialized;

            public static bool FileWrite(string fileName, string data, Encoding encoding)
            {
                if (!IsEnabled || string.IsNullOrEmpty(fileName)) return false;
                files[fileName] = encoding.GetBytes(data ?? string.Empty);
                return true;
            }

            public static RemoteStorageFile[] GetFiles()
            {
                return files.Select(f => new RemoteStorageFile { name = f.Key, Data = f.Value }).ToArray();
            }
        }
    }

    /// <summary>Workshop uploads: they fail, as no Steam client is there to take them.</summary>
    public static class UserGeneratedContent
    {
        public static class Client
        {
            public static void CreateItem(WorkshopItemData item, string changeNote, string[] additionalPreviews, string[] additionalTags,
                Action<WorkshopItemDataCreateStatus> callback, Action<UGCUpdateHandle_t> uploadStarted, Action<CreateItemResult_t> fileCreated)
            {
                callback?.Invoke(new WorkshopItemDataCreateStatus { hasError = true, errorMessage = "Steam is not running.", data = item });
            }

            public static void UpdateItem(WorkshopItemData item, string changeNote, string[] additionalPreviews, string[] additionalTags,
                Action<WorkshopItemDataCreateStatus> callback, Action<UGCUpdateHandle_t> uploadStarted)
            {
                callback?.Invoke(new WorkshopItemDataCreateStatus { hasError = true, errorMessage = "Steam is not running.", data = item });
            }
        }
    }
}

namespace HeathenEngineering.SteamworksIntegration.UI
{
    /// <summary>Shows a user's profile (name and avatar); here it keeps the user it was given.</summary>
    public class FriendProfile : MonoBehaviour
    {
        public UserData UserData { get; set; }
    }
}
