using Mirror;
using UnityEngine;


// 언제 Steam 버튼으로 넘어갈 지 모르니까 Steam 버튼만 사용하기 가능하도록
// 1. Steam ID로 접속하려할 경우 Steam NetworkManager 로 대체하도록
// 2. 로컬 IP로 접속할 경우, Telepathy NetworkManager로 대체하도록.
// 둘 중 하나를 대체하지 않으면, NetworkManager.singleton이 NULL일 수 있음!
// Kcp 접속은... 불가능!
public class NetworkManagerSelector : MonoBehaviour {
    public GameObject managerPrefabForSteam;  // Steam용 NetworkManager 프리팹
    public GameObject managerPrefabForEditor; // Telepathy 용

    private void Start() {
        // 이미 싱글톤이 씬에 있다면 다시 만들지 마세요.
        if (NetworkManager.singleton) {
            return;
        }
        Instantiate(managerPrefabForSteam);
    }
}
