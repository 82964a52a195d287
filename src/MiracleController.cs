using Mirror;

public class MiracleController : NetworkBehaviour
{
}
