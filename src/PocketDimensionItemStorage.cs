using Mirror;

public class PocketDimensionItemStorage : NetworkBehaviour
{
}
