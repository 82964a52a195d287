/*
 * A Mirror network behaviour declared without members of its own.
 */
using Mirror;

public class NPCRole : NetworkBehaviour
{
}
