using UnityEngine;
using Mirror;

public class NetworkPlayer : NetworkBehaviour {
    public GameObject networkSaveManagerPrefab;

    public PlayerSpawner playerSpawner;

    // 현재 컴포넌트가 로컬 소유인 경우 이를 저장할 변수에 등록됨
    public static NetworkPlayer Self { get; private set; } = null;

    // NetworkBehaviour.Start/OnStart(서버).. 중에서 OnStartAuthority가 적합한듯 해서 이걸로 결정
    public override void OnStartAuthority() {
        base.OnStartAuthority();
        Self = this;
    }
    public override void OnStopAuthority() {
        base.OnStopAuthority();
        // Cleared when authority is lost, so Self never refers to a player this client no longer
        // owns.
        Self = null;
    }
}
