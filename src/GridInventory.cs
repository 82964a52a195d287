using Mirror;

public class GridInventory : NetworkBehaviour
{
}
