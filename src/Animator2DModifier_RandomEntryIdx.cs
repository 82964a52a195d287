using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the entry state at a random frame offset so that identical animators do not play in
/// lockstep.
/// </summary>
[RequireComponent(typeof(Animator2D_Basic))]
public class Animator2DModifier_RandomEntryIdx : MonoBehaviour
{
    [Header("꼭 채워 놓지 않아도 GetComponent로 찾음")]
    public Animator2D_Basic animator; //실제 Animator2D 클래스를 담아놓을 곳
    public List<Animator2D_Basic> subAnimators = new List<Animator2D_Basic>(); //캐릭터별 2d 애니메이션을 담아볼곳

    private void Awake()
    {
        //Inspector에서 직접 할당하지 않았다면, GetComponent로 할당
        if (animator == false)
        {
            animator = GetComponent<Animator2D_Basic>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        //랜덤값 생성
        float random = Random.Range(0f, 1f);

        if (animator != false)
        {
            //Animator2D_Basic, random값
            animator.entryStateDefaultFrameOffset = random;
        }

        if (subAnimators.Count > 0)
        {
            foreach (Animator2D_Basic animator2D_Basic in subAnimators)
            {
                animator2D_Basic.entryStateDefaultFrameOffset = random;
            }
        }
    }
}
