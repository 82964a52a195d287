using Mirror;
using UnityEngine;

public class UnitAddon_CorpseRemover : MonoBehaviour
{
}
