using Mirror;
using UnityEngine;

public class AskardExecutionFx : MonoBehaviour
{
}
