using Mirror;

public class Safe : NetworkBehaviour
{
}
