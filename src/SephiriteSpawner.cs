/*
 * Creates, on server start, one Sephirite per connected client at the spawner's position and
 * spawns it with that client's player object as owner. Each chest's seed is the spawner's RandomID
 * plus the owner's PlayerAvatar RandomID, so players get different rolls from the same spot.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using Mirror;

public class SephiriteSpawner : NetworkAreaProp, IRandomID {
    public string sephiritePrefabName = "Sephirite";
    public int RandomID { get; set; }

    private void OnDrawGizmos() {
        Gizmos.DrawWireSphere(this.transform.position, 1f);
    }

    public override void OnStartServer() {
        base.OnStartServer();
        foreach (KeyValuePair<int, NetworkConnectionToClient> item in NetworkServer.connections) {
            // A connection without a player object yields an unowned chest with client seed 0.
            GameObject owner = null;
            if(item.Value != null && item.Value.identity != null) {
                owner = item.Value.identity.gameObject;
            }
            int clientSeed = 0;
            if (owner) {
                var player = owner.GetComponent<PlayerAvatar>();
                clientSeed = player.RandomID;
            }
            var sephiritePrefab = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabName);
            if (sephiritePrefab) {
                var sephiriteObj = Instantiate(sephiritePrefab, this.transform.position, Quaternion.identity);
                sephiriteObj.GetComponent<Sephirite>().Initialize(RandomID + clientSeed);
                NetworkServer.Spawn(sephiriteObj, owner);
            }
        }
    }

    public void SetRandomID(int id) {
        RandomID = id;
    }
}
