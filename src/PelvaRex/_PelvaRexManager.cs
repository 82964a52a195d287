/*
 * Sends game analytics events to one collector URL as JSON POST requests, without the caller
 * waiting for the result. Each Record method first returns early inside the Unity editor or when
 * the DataCollectionAgreement option is off. It then serializes the event with Json.NET, uploads
 * the UTF-8 body, and logs any failure instead of throwing it. The typed methods first wrap their
 * input in a matching _ForWebRequest class. That class copies the property-based event data into
 * public fields and adds a fixed log_type string so the server can tell the events apart. The
 * generic method sends whatever object it receives without any wrapping.
 */
using Cysharp.Threading.Tasks;
using Mirror;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PelvaRex
{
    /// <summary>
    /// 해당 매니저의 메소드를 실행하면 분석 서버로 Game Event 정보를 전송한다.
    /// </summary>
    public static class PelvaRexManager
    {
        /// <summary>
        /// 우리가 설정한 백엔드 URL 주소입니다.
        /// 이 URL을 통해 이벤트 데이터를 서버로 전송합니다.
        /// </summary>
        public const string WebRequestUrl = "https://game-event-collector.example";

        /// <summary>
        /// 아무 이벤트 타입이나 넘기면 json 포맷으로 serialize 한 다음 분석 서버로 전송함.
        /// </summary>
        public static async UniTaskVoid RecordAnalyticsEvent(System.Object ev)
        {
            {
                // The editor check comes first and needs no options access, so editor runs return
                // before reading OptionsBinding and send nothing.
                if (Application.isEditor)
                {
                    Debug.Log("Analytics Event 에디터에서는 비활성화");
                    return;
                }

                // Consent is opt-in: GetBool's fallback of false means a missing
                // DataCollectionAgreement option also blocks sending. This check sits outside the
                // try, so an exception thrown while reading options is not logged by the catch
                // below.
                if (OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false) == false)
                    return;
            }

            try
            {
                // A null ev becomes the JSON text null. Otherwise Json.NET writes the object's
                // public members as they are, so no log_type appears unless the object has one.
                string json = JsonConvert.SerializeObject(ev);

                // Leaving the using block disposes the request, and by default the request also
                // disposes the upload and download handlers attached below.
                using (UnityWebRequest webRequest = new UnityWebRequest(WebRequestUrl, "POST"))
                {
                    byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
                    webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    // A response buffer is attached, but its contents are never read here.
                    webRequest.downloadHandler = new DownloadHandlerBuffer();
                    // UploadHandlerRaw sends the bytes unchanged, and this header tells the server
                    // to parse them as JSON.
                    webRequest.SetRequestHeader("Content-Type", "application/json");

                    // Awaiting hands control back until the request completes. Because the method
                    // returns UniTaskVoid, callers cannot wait for or observe the upload.
                    await webRequest.SendWebRequest();

                    // A non-success result is only logged. The event is not retried or queued, so
                    // it is dropped.
                    if (webRequest.result != UnityWebRequest.Result.Success)
                        Debug.LogError("웹 리퀘스트 실패: " + webRequest.error);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged here, without the stack trace. The session method
                // also logs the full exception.
                Debug.LogError("Analytics Event 오류 발생: " + e.Message);
            }
        }

        /// <summary>
        /// 네트워크 에러 이벤트를 올림
        /// </summary>
        public static async UniTaskVoid RecordAnalyticsEvent_NetworkError(AnalyticsEvent_NetworkError networkError)
        {
            {
                if (Application.isEditor)
                {
                    Debug.Log("Analytics Event 에디터에서는 비활성화");
                    return;
                }

                if (OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false) == false)
                    return;
            }

            try
            {
                // The wrapper adds log_type network_error. Under default settings, Json.NET writes
                // the Mirror TransportError enum as its integer value.
                string json = JsonConvert.SerializeObject(new AnalyticsEvent_NetworkError_ForWebRequest(networkError));

                using (UnityWebRequest webRequest = new UnityWebRequest(WebRequestUrl, "POST"))
                {
                    byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
                    webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    webRequest.downloadHandler = new DownloadHandlerBuffer();
                    webRequest.SetRequestHeader("Content-Type", "application/json");

                    await webRequest.SendWebRequest();

                    if (webRequest.result != UnityWebRequest.Result.Success)
                        Debug.LogError("웹 리퀘스트 실패: " + webRequest.error);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Analytics Event 오류 발생: " + e.Message);
            }
        }

        /// <summary>
        /// 무기 강화 이벤트를 올림
        /// </summary>
        public static async UniTaskVoid RecordAnalyticsEvent_WeaponUpgrade(AnalyticsEvent_WeaponUpgradeData weaponUpgrade)
        {
            {
                if (Application.isEditor)
                {
                    Debug.Log("Analytics Event 에디터에서는 비활성화");
                    return;
                }

                if (OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false) == false)
                    return;
            }

            try
            {
                // The wrapper copies the three ints and tags the body with log_type
                // weapon_upgrade. A null argument throws inside the constructor and is logged by
                // the catch.
                string json = JsonConvert.SerializeObject(new AnalyticsEvent_WeaponUpgradeData_ForWebRequest(weaponUpgrade));

                using (UnityWebRequest webRequest = new UnityWebRequest(WebRequestUrl, "POST"))
                {
                    byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
                    webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    webRequest.downloadHandler = new DownloadHandlerBuffer();
                    webRequest.SetRequestHeader("Content-Type", "application/json");

                    await webRequest.SendWebRequest();

                    if (webRequest.result != UnityWebRequest.Result.Success)
                        Debug.LogError("웹 리퀘스트 실패: " + webRequest.error);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Analytics Event 오류 발생: " + e.Message);
            }
        }

        /// <summary>
        /// 세션 정보를 올림
        /// </summary>
        public static async UniTaskVoid RecordAnalyticsEvent_SessionData(AnalyticsEvent_SessionData sessionData)
        {
            // Unlike the other typed methods, only the editor check sits outside the try. The
            // version and consent checks below run inside it, so their exceptions are caught and
            // logged. That includes the exception from a null sessionData.
            if (Application.isEditor)
            {
                Debug.Log("Analytics Event 에디터에서는 비활성화");
                return;
            }

            try
            {
                // A game_version of -1 stops reporting. For example, a session built with
                // game_version -1 returns here silently, before consent is even read.
                if (sessionData.game_version == -1)
                    return;

                if (OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false) == false)
                    return;

                string json = JsonConvert.SerializeObject(new AnalyticsEvent_SessionData_ForWebRequest(sessionData));

                using (UnityWebRequest webRequest = new UnityWebRequest(WebRequestUrl, "POST"))
                {
                    byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
                    webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    webRequest.downloadHandler = new DownloadHandlerBuffer();
                    webRequest.SetRequestHeader("Content-Type", "application/json");

                    await webRequest.SendWebRequest();

                    if (webRequest.result != UnityWebRequest.Result.Success)
                        Debug.LogError("웹 리퀘스트 실패: " + webRequest.error);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Analytics Event 오류 발생: " + e.Message);
                // LogException adds the stack trace that the message-only log above leaves out.
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Holds one fountain item choice. It has no constructor, so callers set its fields directly.
    /// Passing it to the generic RecordAnalyticsEvent still puts log_type fountain_item_selection
    /// in the JSON.
    /// </summary>
    [Serializable]
    public class AnalyticsEvent_FountainItemSelection_ForWebRequest
    {
        public int id;
        public short chapter_id;
        public int game_version;
        public short hard_mode_level;
        /// <summary>
        /// items serializes as a JSON array, or as null if left unset.
        /// </summary>
        public int[] items;

        /// <summary>
        /// Field initializers run on construction, so every instance carries this tag without the
        /// caller setting it.
        /// </summary>
        public string log_type = "fountain_item_selection";
    }

    /// <summary>
    /// Value type, so copying a list of these into an array copies each entry rather than sharing
    /// it. A default instance has all six fields at 0.
    /// </summary>
    [Serializable]
    public struct AnalyticsItemData
    {
        public int x;
        public int y;
        public int id;
        public int quantity;
        public int level;
        public int rotation;

        public AnalyticsItemData(int x, int y, int id, int quantity, int level, int rotation)
        {
            this.x = x;
            this.y = y;
            this.id = id;
            this.quantity = quantity;
            this.level = level;
            this.rotation = rotation;
        }
    }

    /// <summary>
    /// Value type holding a damageID string, an int elemental value and a float damage amount. A
    /// default instance has a null damageID and zeros.
    /// </summary>
    [Serializable]
    public struct AnalyticsDealStats
    {
        public string damageID;
        public int elemental;
        public float damage;

        public AnalyticsDealStats(string damageID, int elemental, float damage)
        {
            this.damageID = damageID;
            this.elemental = elemental;
            this.damage = damage;
        }
    }

    /// <summary>
    /// Field-based copy of AnalyticsEvent_WeaponUpgradeData that Json.NET serializes with an added
    /// log_type of weapon_upgrade.
    /// </summary>
    [Serializable]
    public class AnalyticsEvent_WeaponUpgradeData_ForWebRequest
    {
        public int id;
        public int version;
        public int upgrade_selection_id;

        public string log_type = "weapon_upgrade";

        public AnalyticsEvent_WeaponUpgradeData_ForWebRequest(AnalyticsEvent_WeaponUpgradeData weaponUpgrade)
        {
            this.id = weaponUpgrade.id;
            this.version = weaponUpgrade.version;
            this.upgrade_selection_id = weaponUpgrade.upgrade_selection_id;
        }
    }

    /// <summary>
    /// Caller-facing input with settable properties. It carries no log_type and is wrapped before
    /// sending.
    /// </summary>
    public class AnalyticsEvent_WeaponUpgradeData
    {
        public int id { get; set; }
        public int version { get; set; }
        public int upgrade_selection_id { get; set; }
    }

    /// <summary>
    /// Flattened per-session record with one fixed block of fields for each of four player slots.
    /// The nullable player fields let unused slots serialize as null rather than 0.
    /// </summary>
    [Serializable]
    public class AnalyticsEvent_SessionData_ForWebRequest
    {
        // 공통
        public Guid id;                     // 고유값
        public DateTime created_at;         // 발생일
        public short end_type;              // 도달 종료 타입
        public float play_time;             // 플레이 시간
        public string stage_name;           // 도달 스테이지
        public float total_progress;        // 진행도
        public short chapter_id;            // 챕터 번호
        public short total_players;         // 전투 참여 인원
        /// <summary>
        /// Copied unchanged. Through RecordAnalyticsEvent_SessionData, a value of -1 never reaches
        /// this type, because the check runs before wrapping.
        /// </summary>
        public int game_version;            // 게임 버전
        public short hard_mode_level;       // 하드모드 레벨

        // 플레이어 1
        public short? player1_level;
        public short? player1_death_count;
        public int? player1_weapon_id;
        public string player1_costume;
        public string player1_miracle;
        public AnalyticsItemData[] player1_inventory_snapshot;
        public AnalyticsDealStats[] player1_deal_stats;

        // 플레이어 2 등...
        public short? player2_level;
        public short? player2_death_count;
        public int? player2_weapon_id;
        public string player2_costume;
        public string player2_miracle;
        public AnalyticsItemData[] player2_inventory_snapshot;
        public AnalyticsDealStats[] player2_deal_stats;

        public short? player3_level;
        public short? player3_death_count;
        public int? player3_weapon_id;
        public string player3_costume;
        public string player3_miracle;
        public AnalyticsItemData[] player3_inventory_snapshot;
        public AnalyticsDealStats[] player3_deal_stats;

        public short? player4_level;
        public short? player4_death_count;
        public int? player4_weapon_id;
        public string player4_costume;
        public string player4_miracle;
        public AnalyticsItemData[] player4_inventory_snapshot;
        public AnalyticsDealStats[] player4_deal_stats;

        public string log_type = "session_data";

        /// <summary>
        /// Copies the shared fields directly. For each player slot it copies scalars and strings as
        /// they are and turns the inventory List into an array.
        /// </summary>
        public AnalyticsEvent_SessionData_ForWebRequest(AnalyticsEvent_SessionData sessionData)
        {
            this.id = sessionData.id;
            this.created_at = sessionData.created_at;
            this.end_type = sessionData.end_type;
            this.play_time = sessionData.play_time;
            this.stage_name = sessionData.stage_name;
            this.total_progress = sessionData.total_progress;
            this.chapter_id = sessionData.chapter_id;
            this.total_players = sessionData.total_players;
            this.game_version = sessionData.game_version;
            this.hard_mode_level = sessionData.hard_mode_level;

            this.player1_level = sessionData.player1_level;
            this.player1_death_count = sessionData.player1_death_count;
            this.player1_weapon_id = sessionData.player1_weapon_id;
            this.player1_costume = sessionData.player1_costume;
            this.player1_miracle = sessionData.player1_miracle;
            // A null list and an empty list both become null, so the server never receives an
            // empty inventory array. A list of 3 items becomes a new 3-element array, and later
            // edits to the list do not change it.
            this.player1_inventory_snapshot = sessionData.player1_inventory_snapshot != null && sessionData.player1_inventory_snapshot.Count > 0 ? sessionData.player1_inventory_snapshot.ToArray() : null;
            this.player1_deal_stats = null;

            this.player2_level = sessionData.player2_level;
            this.player2_death_count = sessionData.player2_death_count;
            this.player2_weapon_id = sessionData.player2_weapon_id;
            this.player2_costume = sessionData.player2_costume;
            this.player2_miracle = sessionData.player2_miracle;
            this.player2_inventory_snapshot = sessionData.player2_inventory_snapshot != null && sessionData.player2_inventory_snapshot.Count > 0 ? sessionData.player2_inventory_snapshot.ToArray() : null;
            this.player2_deal_stats = null;

            this.player3_level = sessionData.player3_level;
            this.player3_death_count = sessionData.player3_death_count;
            this.player3_weapon_id = sessionData.player3_weapon_id;
            this.player3_costume = sessionData.player3_costume;
            this.player3_miracle = sessionData.player3_miracle;
            this.player3_inventory_snapshot = sessionData.player3_inventory_snapshot != null && sessionData.player3_inventory_snapshot.Count > 0 ? sessionData.player3_inventory_snapshot.ToArray() : null;
            this.player3_deal_stats = null;

            this.player4_level = sessionData.player4_level;
            this.player4_death_count = sessionData.player4_death_count;
            this.player4_weapon_id = sessionData.player4_weapon_id;
            this.player4_costume = sessionData.player4_costume;
            this.player4_miracle = sessionData.player4_miracle;
            this.player4_inventory_snapshot = sessionData.player4_inventory_snapshot != null && sessionData.player4_inventory_snapshot.Count > 0 ? sessionData.player4_inventory_snapshot.ToArray() : null;
            this.player4_deal_stats = null;
        }
    }

    /// <summary>
    /// Field-based copy of AnalyticsEvent_NetworkError with log_type network_error. error_type is
    /// Mirror's TransportError enum.
    /// </summary>
    [Serializable]
    public class AnalyticsEvent_NetworkError_ForWebRequest
    {
        public int id;
        /// <summary>
        /// Json.NET writes this as an ISO 8601 string. Whether it ends with Z, an offset or nothing
        /// depends on the DateTime's Kind.
        /// </summary>
        public DateTime created_at;
        public string from;
        public TransportError error_type;
        public string message;

        public string log_type = "network_error";

        public AnalyticsEvent_NetworkError_ForWebRequest(AnalyticsEvent_NetworkError networkError)
        {
            this.id = networkError.id;
            this.created_at = networkError.created_at;
            this.message = networkError.message;
            this.from = networkError.from;
            this.error_type = networkError.error_type;
        }
    }

    /// <summary>
    /// Caller-facing network error input with settable properties, wrapped before sending.
    /// </summary>
    public class AnalyticsEvent_NetworkError
    {
        public int id { get; set; }
        public DateTime created_at { get; set; }
        public string from { get; set; }
        public TransportError error_type { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Caller-facing session input. Inventories and deal stats are Lists here and are turned into
    /// arrays or null in the wrapper.
    /// </summary>
    public class AnalyticsEvent_SessionData
    {
        // 공통
        public Guid id { get; set; }                    // 고유값
        public DateTime created_at { get; set; }        // 발생일
        public short end_type { get; set; }             // 도달 종류 타입
        public float play_time { get; set; }            // 플레이 시간
        public string stage_name { get; set; }          // 도달 스테이지
        public float total_progress { get; set; }       // 진행도
        public short chapter_id { get; set; }           // 챕터 번호
        public short total_players { get; set; }        // 전투 참여 인원
        /// <summary>
        /// A value of -1 here makes RecordAnalyticsEvent_SessionData return without sending.
        /// </summary>
        public int game_version { get; set; }           // 게임 버전
        public short hard_mode_level { get; set; }      // 하드모드 레벨

        // 플레이어 1
        public short? player1_level { get; set; }
        public short? player1_death_count { get; set; }
        public int? player1_weapon_id { get; set; }
        public string player1_costume { get; set; }
        public string player1_miracle { get; set; }
        /// <summary>
        /// Leaving this null or empty has the same result: the JSON field is null.
        /// </summary>
        public List<AnalyticsItemData> player1_inventory_snapshot { get; set; }
        public List<AnalyticsDealStats> player1_deal_stats { get; set; }

        // 플레이어 2
        public short? player2_level { get; set; }
        public short? player2_death_count { get; set; }
        public int? player2_weapon_id { get; set; }
        public string player2_costume { get; set; }
        public string player2_miracle { get; set; }
        public List<AnalyticsItemData> player2_inventory_snapshot { get; set; }
        public List<AnalyticsDealStats> player2_deal_stats { get; set; }

        // 플레이어 3
        public short? player3_level { get; set; }
        public short? player3_death_count { get; set; }
        public int? player3_weapon_id { get; set; }
        public string player3_costume { get; set; }
        public string player3_miracle { get; set; }
        public List<AnalyticsItemData> player3_inventory_snapshot { get; set; }
        public List<AnalyticsDealStats> player3_deal_stats { get; set; }

        // 플레이어 4
        public short? player4_level { get; set; }
        public short? player4_death_count { get; set; }
        public int? player4_weapon_id { get; set; }
        public string player4_costume { get; set; }
        public string player4_miracle { get; set; }
        public List<AnalyticsItemData> player4_inventory_snapshot { get; set; }
        public List<AnalyticsDealStats> player4_deal_stats { get; set; }
    }
}
