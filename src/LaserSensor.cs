/*
 * Trips once when a non-leader unit enters its box and belongs to a faction the related faction
 * would attack. It then powers whatever sits at each send position and stops checking. Without a
 * related faction every unit counts. Export and Import save and restore the faction name and the
 * send positions as XML.
 */
using System.Xml.Linq;
using UnityEngine;

public class LaserSensor : MonoBehaviour, IXml
{
    /// <summary>
    /// Shared five-entry scratch buffer reused by every sensor's box cast; only the first returned
    /// count of entries are read.
    /// </summary>
    private static TopdownRigidbody[] rigidbodies = new TopdownRigidbody[5];

    public Vector2 size = Vector2.one;
    public Vector2 offset = Vector2.zero;
    [Header("SendPower")]
    public Vector2[] powerSendPositions = new[] {new Vector2(1,0)};

    bool isActivated;
    public Faction relatedFaction;

    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position + (Vector3)offset, size);
        foreach(var pos in powerSendPositions)
        {
            Gizmos.DrawWireSphere((Vector2)transform.position + pos, 0.1f);
        }
    }

    void Update()
    {
        // Once tripped it stays tripped; nothing here resets isActivated.
        if(isActivated)
            return;

        int num = TopdownSpatialHash.BoxCastNonAlloc((Vector2)transform.position + offset, size, rigidbodies);
        for (int i = 0; i < num; i++)
        {
            if (rigidbodies[i].TryGetComponent<UnitAvatar>(out var avatar))
            {
                long attackableLayer;
                if (relatedFaction != null)
                    attackableLayer = RuntimeFactionManager.Instance.GetAttackableFactionLayer(relatedFaction.name, EPersonality.Aggressive);
                else
                    attackableLayer = 0xFFFFFFFFL;

                // Units flagged NetworkLeader never trip the sensor.
                if ((attackableLayer & RuntimeFactionManager.Instance.FindFactionLayer(avatar.faction)) != 0 && !avatar.NetworkLeader)
                {
                    isActivated = true;

                    // Each collider overlapping a send point that implements IPower is switched
                    // on, so one point can power several receivers.
                    foreach(var pos in powerSendPositions)
                    {
                        foreach (var hit in Physics2D.OverlapPointAll((Vector2)transform.position + pos))
                        {
                            if (hit.transform.TryGetComponent<IPower>(out var powerReceiver))
                            {
                                powerReceiver.SetPowerByLever(true);
                            }
                        }
                    }
                }
            }
        }
    }

    public XElement Export()
    {
        XElement sensorNode = new XElement("laserSensor");

        if(relatedFaction)
        {
            XElement factionNode = new XElement("faction", relatedFaction.name);
            sensorNode.Add(factionNode);
        }

        if(powerSendPositions is not null && powerSendPositions.Length > 0)
        {
            XElement countNode = new XElement("powerSendPositionsCount", powerSendPositions.Length);
            sensorNode.Add(countNode);

            for (int i = 0; i < powerSendPositions.Length; i++)
            {
                // Each position gets its own numbered node, so the third is stored as
                // powerSendPositions2, next to the count node that Import uses to size the array.
                XElement loopNode = new XElement("powerSendPositions" + i, BratavexUtility.Vector2ToString(powerSendPositions[i]));
                sensorNode.Add(loopNode);
            }
        }

        return sensorNode;
    }

    public void Import(XElement element)
    {
        // Looks for a laserSensor child of the given element, so callers pass the parent of the
        // node Export returns.
        XElement sensorNode = element.Element("laserSensor");
        if(sensorNode is null)
            return;

        XElement factionNode = sensorNode.Element("faction");
        if(factionNode is not null)
        {
            relatedFaction = FactionDatabase.FindFactionByName(factionNode.Value);
        }


        // A missing count node leaves an empty array, and a missing numbered node becomes
        // Vector2.zero.
        int powerSendPositionsCount = 0;
        XElement posCountNode = sensorNode.Element("powerSendPositionsCount");
        if(posCountNode is not null)
        {
            powerSendPositionsCount = int.Parse(posCountNode.Value);
        }
        powerSendPositions = new Vector2[powerSendPositionsCount];

        for (int i = 0; i < powerSendPositions.Length; i++)
        {
            XElement loopNode = sensorNode.Element("powerSendPositions" + i);
            if(loopNode is not null)
            {
                powerSendPositions[i] = BratavexUtility.ParseToVector2(loopNode.Value);
            }
            else
            {
                powerSendPositions[i] = Vector2.zero;
            }
        }
    }
}
