/*
 * Checks on connection that client and host run the same application version. Each side registers
 * its message handler when it starts. The client then sends its Application.version to the server.
 * The server compares it with its own version and the static admission flags, and answers with a
 * VersionResponseMessage. After a refusal, the server waits one second before closing the
 * connection so the answer can arrive. In host mode, both sides accept the host's own local
 * connection at once, without any messages.
 */
using System.Collections;
using UnityEngine;
using Mirror;

// 사용법 : 
// 1. NetworkManager의 Authenticator에 BratavexNetworkAuthenticator를 추가
public class BratavexNetworkAuthenticator : NetworkAuthenticator
{
    public LocalizedString serversideClientConnectionDenied = new LocalizedString("UI_Multiplayer_Error_DenyClient_DifferentVersion");

    /// <summary>
    /// Static, so shared by every authenticator instance; when false, remote clients whose version
    /// matches are still refused with LOBBY_NOT_CREATED_OR_RUN_ALREADY_STARTED.
    /// </summary>
    public static bool allowConnection = true;
    private static bool deniedInDungeon = false;

    /// <summary>
    /// Refuses new clients the same way allowConnection does; BratavexNetworkManager also reads it
    /// after a disconnect to pick which dialog to show.
    /// </summary>
    public static bool AccessDeny_InDungeon {get {return deniedInDungeon;} set{ deniedInDungeon = value;}}

    // 메시지 세트: 연결 요청, 성공, 실패
    public struct VersionMessage : NetworkMessage
    {
        public string version;
    }
    public struct VersionResponseMessage : NetworkMessage
    {
        public bool success;
        public string errorMessage;
    }


    // [서버]
    public override void OnStartServer()
    {
        base.OnStartServer();
        // The false argument lets the handler run for connections that are not yet authenticated,
        // which is the state every sender of this message is in.
        NetworkServer.RegisterHandler<VersionMessage>(OnServerVersionMessage,false);
        Debug.Log("Register VersionMessage Handler");
    }

    // [클라이언트]
    public override void OnStartClient()
    {
        base.OnStartClient();
        // Also registered without requiring authentication, because the response arrives before
        // the client is accepted.
        NetworkClient.RegisterHandler<VersionResponseMessage>(OnClientVersionResponseMessage, false);
        Debug.Log("Register VersionResponseMessage Handler");
    }

    // 인증 함수가 서버 ~ 클라이언트에서 다르게 호출됨
    // [서버]
    public override void OnServerAuthenticate(NetworkConnectionToClient conn)
    {
        // 호스트 자신의 연결은 바로 성공 처리, 그 외에는 버전 메시지 수신 후 처리
        if (NetworkServer.localConnection == conn)
        {
            // Remote connections do nothing here and stay pending until their VersionMessage
            // reaches OnServerVersionMessage.
            ServerAccept(conn);
        }
    }

    // 인증 함수가 서버 ~ 클라이언트에서 다르게 호출됨
    // [클라이언트]
    public override void OnClientAuthenticate()
    {
        Debug.Log("On Client AUthenticate");
        // An active server on the client side means host mode, so the client accepts itself and
        // sends nothing.
        if (NetworkServer.active)
        {
            // 호스트 핸들링
            ClientAccept();
            return;
        }

        Debug.Log("Send Version Message To Server : " + Application.version);
        Debug.Log(string.Format("NetworkClient.connection.isAuthenticated : {0}", NetworkClient.connection.isAuthenticated));
        NetworkClient.Send(new VersionMessage
        {
            version = Application.version
        });
    }


    // [호스트] 클라이언트로부터 버전 메시지 수신
    private void OnServerVersionMessage(NetworkConnectionToClient conn, VersionMessage message)
    {
        // Drops repeated version messages from a connection that has already been accepted.
        if (conn.isAuthenticated) return;

        // 상대의 버전 확인 --- 클라이언트와 호스트가 동일한지 확인
        if (message.version != Application.version)
        {
            // The host-side notice appears only when both UIManager and the log viewer exist; the
            // refusal proceeds either way.
            if (UIManager.Instance)
            {
                UI_HUDLogViewer hudLogViewer = UIManager.Instance.GetElement<UI_HUDLogViewer>();
                if (hudLogViewer)
                {
                    Loc.KeywordValue keyword1 = new Loc.KeywordValue("MY_VERSION",Application.version);
                    Loc.KeywordValue keyword2 = new Loc.KeywordValue("CLIENT_VERSION",message.version);
                    hudLogViewer.SpawnLog(Loc.Convert(serversideClientConnectionDenied.ToString(),keyword1,keyword2),Color.yellow);
                }
            }
            // 버전 불일치: 실패 메시지 전송
            Debug.LogWarning("클라이언트 버전 불일치: " + message.version);
            VersionResponseMessage response = new VersionResponseMessage
            {
                success = false,
                errorMessage = "DIFFERENT_VERSION"
            };
            conn.Send(response); // 실패 메시지를 보내고
            // Rejecting in the coroutine rather than here gives the failure response time to be
            // sent before the connection closes.
            StartCoroutine(DelayedReject(conn));
            return;
        }
        
        Debug.Log("클라이언트 버전 일치");
        Debug.Log(conn);
        // The host's own connection was already accepted in OnServerAuthenticate, so it gets no
        // response here.
        if (NetworkServer.localConnection != conn) {
            Debug.Log("DIFF");
            // Either flag alone is enough to refuse, even though the version matches.
            if(allowConnection == false || deniedInDungeon) {
                Debug.Log("Reject");
                var msg = new VersionResponseMessage {
                    success = false,
                    errorMessage = "LOBBY_NOT_CREATED_OR_RUN_ALREADY_STARTED",
                };
                conn.Send(msg); // 실패 메시지를 보내고
                StartCoroutine(DelayedReject(conn));
            }
            else {
                Debug.Log($"Accept {conn.connectionId}");
                var msg = new VersionResponseMessage {
                    success = true,
                    errorMessage = "SUCCESS_WELCOME_CLIENT", // 이런 성공메시지는 La에서 번역 못해도 됨
                };
                conn.Send(msg);
                // The success response is sent before ServerAccept, so the client receives it and
                // calls ClientAccept.
                ServerAccept(conn);
            }
        }
    }

    // 실패 메시지가 전달될 시간을 준 뒤 연결 종료
    private IEnumerator DelayedReject(NetworkConnectionToClient conn)
    {
        // The length of the delay is the time the client has to receive the failure message.
        yield return new WaitForSeconds(1f);
        ServerReject(conn);
    }

    // [클라이언트] 서버로부터 버전 응답 수신
    private void OnClientVersionResponseMessage(VersionResponseMessage message)
    {
        // Only success decides the outcome; errorMessage is just logged.
        if (message.success)
        {
            // 호스트가 클라이언트를 수용
            Debug.Log("서버와의 연결 성공");
            ClientAccept();
        }
        else
        {
            // 서버 불허
            Debug.LogWarning("서버와의 연결 실패: " + message.errorMessage);
            ClientReject();
        }
    }


}
