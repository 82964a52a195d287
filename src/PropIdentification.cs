using UnityEngine;

/// <summary>
/// Names a prop of a hand-placed floor so events can find it by id (FloorGenerator's searchable props).
/// </summary>
public class PropIdentification : MonoBehaviour
{
    public string id = "";
}
