using Mirror;

public class FarmAbilityController : NetworkBehaviour
{
}
