using Mirror;

public class HardModeManager : NetworkBehaviour
{
}
