/*
 * Turns a Unity Button into a hold-to-activate control: its own onClick listeners are taken away
 * at start and invoked only after a press has been held until clickTimer completes. A press starts
 * from a left mouse button down on the button, or from the submit action while the button is
 * selected. inputType records which of these started it, so only the matching release ends it.
 * Update advances the timer while clicking is true and mirrors its ratio on the optional progress
 * bar. A parent scroll drag that starts mid-hold cancels the hold once the button moves far enough
 * or the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_DelayedButtonClickAction : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
{
    #region 時限ボタンクリック
    /// <summary>
    /// 長押し時間設定
    /// </summary>
    public Timer clickTimer = new Timer(1.0f);

    /// <summary>
    /// プログレスバーイメージ
    /// </summary>
    public Image progressBar;
    #endregion
    #region　クラスパラメータ
    /// <summary>
    /// マウス対応かキーボード対応かを保存
    /// </summary>
    enum InputType
    {
        None,
        Keyboard,
        Mouse
    }
    
    /// <summary>
    /// ボタンインスタンス
    /// </summary>
    private Button button;
    /// <summary>
    /// ボタンイベント
    /// </summary>
    private Button.ButtonClickedEvent baseEvent;
    /// <summary>
    /// クリックしているか
    /// </summary>
    private bool _clicking;
    /// <summary>
    /// クリックしているかプロパティ
    /// </summary>
    private bool clicking
    {
        get
        {
            return _clicking;
        }
        set
        {
            _clicking = value;
        }
    }
    /// <summary>
    /// スクロールしているか
    /// </summary>
    private bool isScrollRectDrag;
    /// <summary>
    /// スクロール開始時のポイント
    /// </summary>
    private Vector3 scrollRectBeginPoint = Vector3.zero;

    /// <summary>
    /// このボタンを含む親スクロール
    /// </summary>
    public UI_CustomScrollRect parentScrollRect;
    /// <summary>
    /// 判定されている入力タイプ
    /// </summary>
    private InputType inputType = InputType.None;
    #endregion
    #region unityイベント
    /// <summary>
    /// Moving the listeners into baseEvent and giving the Button an empty event means a normal
    /// click does nothing; only Update invokes baseEvent, after a full hold.
    /// </summary>
    void Start()
    {
        //ボタンコンポーネント取得
        button = this.GetComponent<Button>();

        //ボタンイベント抜き取る
        baseEvent = button.onClick;

        //こいつがあると使いないビヘイビアが動いてタップした時とかに見た目やColor、アニメーションなど加工があるから削除
        button.onClick = new Button.ButtonClickedEvent();

        //プログレスバー有効の場合
        if(progressBar)
        {
            //進行割合を0にする
            progressBar.fillAmount = 0.0f;
        }

        //親スクロールがある場合
        if(parentScrollRect != null)
        {
            //アクション登録
            parentScrollRect.onBeginDrag += OnScrollRectBeginDrag;
            parentScrollRect.onEndDrag += OnScrollRectEndDrag;
        }
    }  

    void Update()
    {
        //現在選択が対象のボタンの場合
        if(EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject)
        {
            //決定が押された場合
            if(UIInputModule.currentModule.submit.action.WasPressedThisFrame())
            {
                //いまからは入力タイプはキーボード
                inputType = InputType.Keyboard;
                //ボタン押す
                OnDown();
            }
            else if(UIInputModule.currentModule.submit.action.WasReleasedThisFrame())
            {
                //押すクリック解除
                if(inputType == InputType.Keyboard)
                {
                    OnUp();
                    inputType = InputType.None;
                }
            }
        }

        //ドラッグ中
        if(isScrollRectDrag)
        {
            //始点からの距離判定
            Vector3 dif = scrollRectBeginPoint - this.transform.position;
            // Distance is in world units from the position saved when the drag began; e.g. a
            // button scrolled 40 units away gives magnitude 40 > 30 and cancels the hold, while 20
            // units leaves it running.
            if(clicking && dif.magnitude > 30)
            {
                //クリック終了
                clicking = false;
            }
        }

        //クリック中
        if(clicking)
        {
            //時間経過
            if(clickTimer.Update(Time.unscaledDeltaTime))
            {
                //ボタン押す
                baseEvent.Invoke();
                //クリック終了
                clicking = false;
            }

            //プログレスバー
            if(progressBar)
            {
                //進行割合を反映
                progressBar.fillAmount = clickTimer.Ratio;
            }

            //押してる最中にセレクト変わった場合
            if(EventSystem.current.currentSelectedGameObject != gameObject && inputType == InputType.Keyboard)
            {
                inputType = InputType.None;
                clicking = false;
                return;
            }
        }
        else
        {
            //プログレスバー
            if(progressBar)
            {
                //進行割合を0にする
                progressBar.fillAmount = 0.0f;
            }            
        }
    }
    
    private void OnEnable()
    {
        //ポップアップを閉じたとき割り込まれてしまう恐れがあるので一応OFFにした時に動かないようにしておく
        OnUp();
    }

    void OnDisable()
    {
        //非アクティブになったときはクリック中の場合視覚的なイメージから動作しないのは紛らわしいので操作をリセットして誤動作を防ぐ
        OnUp();
    }
    #endregion
    #region インターフェース
    /// <summary>
    /// クリックされた
    /// </summary>
    public void OnDown()
    {
        //クリック用のタイマーセット
        clickTimer.SetTimer(0.0f);
        //クリック開始
        clicking = true;
    }

    /// <summary>
    /// クリックされ終わった
    /// </summary>
    public void OnUp()
    {
        // While a parent scroll drag is in progress a release is ignored, so the hold is ended by
        // the distance check in Update or by OnScrollRectEndDrag instead.
        if(!isScrollRectDrag)
        {
            //クリック終了
            clicking = false;
        }
    }
    /// <summary>
    /// ポインター押された
    /// </summary>
    /// <param name="eventData">マウス情報</param>
    public void OnPointerDown(PointerEventData eventData)
    {
        //マウスの左クリック以外は何もしない
        if(eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        //いまからは入力タイプはマウス
        inputType = InputType.Mouse;

        //ボタン押す
        OnDown();
    }

    /// <summary>
    /// ポインター解除された
    /// </summary>
    /// <param name="eventData">マウス情報</param>
    public void OnPointerUp(PointerEventData eventData)
    {
        // Ignoring releases that did not follow a mouse press keeps a pointer-up from ending a
        // keyboard hold.
        if(inputType == InputType.Mouse)
        {
            //押すクリック解除
            OnUp();

            //クリック終了と同時に入力状態を失うのでスルー可能にする
            inputType = InputType.None;
        }
    }
    #endregion
    #region マウスカーソルの位置から出たとき処理
    /// <summary>
    /// ポインターが離れた
    /// </summary>
    /// <param name="eventData">マウス情報</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        // inputType stays Mouse here, so the later OnPointerUp still resets it to None.
        if(inputType == InputType.Mouse)
        {
            //マウスでクリック中は外に出た場合クリックを解除
            clicking = false;
        }
    }
    #endregion
    #region 親スクロールのドラッグの開始と終了時処理
    /// <summary>
    /// 親スクロールビュードラッグ開始
    /// </summary>
    public void OnScrollRectBeginDrag()
    {
        // The start point is only recorded for a drag that begins during a hold; otherwise
        // isScrollRectDrag stays false and Update skips the distance check.
        if(clicking)
        {
            //スクロール開始
            isScrollRectDrag = true;
            //始点座標保存
            scrollRectBeginPoint = this.transform.position;
        }
    }

    /// <summary>
    /// 親スクロールビュードラッグ終了
    /// </summary>
    public void OnScrollRectEndDrag()
    {
        // Ending the drag cancels any hold still running, so a press that survived the scroll
        // never completes afterwards.
        isScrollRectDrag = false;
        clicking = false;
    }
    #endregion
}
