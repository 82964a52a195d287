using Mirror;

public class MiracleSelector2 : NetworkBehaviour
{
}
