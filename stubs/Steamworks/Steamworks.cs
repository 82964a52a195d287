// Stand-in for Steamworks.NET (namespace Steamworks, and its SteamManager script): no Steam client runs here. The
// Steam API counts as initialized only when an app id is configured (the SteamAppId environment variable or a
// steam_appid.txt in the working directory), as SteamAPI_Init needs one; even then nothing is owned or subscribed,
// and the overlay cannot open.
using System;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNoConnection = 3,
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    public enum ELobbyDistanceFilter
    {
        k_ELobbyDistanceFilterClose,
        k_ELobbyDistanceFilterDefault,
        k_ELobbyDistanceFilterFar,
        k_ELobbyDistanceFilterWorldwide,
    }

    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default = 0,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public bool IsValid() => m_SteamID != 0;

        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public override string ToString() => m_AppId.ToString();
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }

        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct UGCUpdateHandle_t
    {
    }

    public struct CreateItemResult_t
    {
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    /// <summary>Whether the Steam API came up, and under which app id.</summary>
    internal static class SteamState
    {
        /// <summary>The configured app id, 0 when none is configured (read each time, so a run can set it late).</summary>
        internal static uint AppId
        {
            get
            {
                string text = Environment.GetEnvironmentVariable("SteamAppId");
                if (string.IsNullOrWhiteSpace(text) && File.Exists("steam_appid.txt")) text = File.ReadAllText("steam_appid.txt");
                uint.TryParse(text?.Trim(), out uint appId);
                return appId;
            }
        }

        internal static bool Initialized => AppId != 0;
    }

    public static class SteamApps
    {
        /// <summary>Ownership of an app or DLC: never owned here, as no Steam account is signed in.</summary>
        public static bool BIsSubscribedApp(AppId_t appID) => false;
    }

    public static class SteamFriends
    {
        /// <summary>The Steam overlay is not available without the client: the page is not opened.</summary>
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
        {
            Debug.LogWarning("Steam overlay is not available; not opening " + pchURL);
        }
    }
}

/// <summary>The Steamworks.NET start-up script: tells whether the Steam API is up.</summary>
public class SteamManager : MonoBehaviour
{
    public static bool Initialized => Steamworks.SteamState.Initialized;
}
