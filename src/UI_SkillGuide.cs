/*
 * Has empty Start and Update hooks, so attaching it adds no runtime behavior.
 */
using UnityEngine;

public class UI_SkillGuide : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
