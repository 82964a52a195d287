/*
 * Mirror network behaviour that declares no members of its own.
 */
using Mirror;

public class BigElevatorFloor : NetworkBehaviour
{
}
