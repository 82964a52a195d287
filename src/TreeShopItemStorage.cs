using Mirror;

public class TreeShopItemStorage : NetworkBehaviour
{
}
