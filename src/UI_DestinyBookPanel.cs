/*
 * Panel whose Close first runs the UIBase close and then restarts the game through the network
 * manager singleton, cast to BratavexNetworkManager; its two public methods set the named destiny
 * switch to true or false.
 */
using Mirror;
using UnityEngine;



/// <summary>
/// 運命の書パネルクラス
/// </summary>
public class UI_DestinyBookPanel : UIBase
{
    /// <summary>
    /// 閉じる時の処理を上書き
    /// </summary>
    public override void Close()
    {
        //基底クラスの処理も呼ぶ
        base.Close();

        // ネットワークマネージャーのゲームリスタート処理を呼ぶ
        //　全ての運命の書を閉じたら次のゲーム開始だから
        (NetworkManager.singleton as BratavexNetworkManager).RestartGame();
    }

    public void SetDestinyTrue(string destinyDummy)
    {
        SwitchManager.SetDestinySwitch(destinyDummy, true);
    }
    public void SetDestinyFalse(string destinyDummy)
    {
        SwitchManager.SetDestinySwitch(destinyDummy, false);
    }
}
