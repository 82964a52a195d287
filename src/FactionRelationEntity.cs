/*
 * Asset listing directional relations, each from one faction toward a target, with a design tier
 * that RuntimeFactionManager.CreateNewRelation turns into a starting relation value.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Faction Relations", menuName = "FactionRelation")]
public class FactionRelationEntity : ScriptableObject
{
    [System.Serializable]
    public class RelationMetadata
    {
        public Faction from;
        public Faction target;
        /// <summary>
        /// Values 0, 1, 3 and 4 map to -80, -40, 40 and 80, and anything else maps to 0.
        /// </summary>
        public int relation;

        public RelationMetadata()
        {
            from = null;
            target = null;
            relation = 0;
        }

        public RelationMetadata(Faction from, Faction target, int relation)
        {
            this.from = from;
            this.target = target;
            this.relation = relation;
        }
    }

    public List<RelationMetadata> metadata = new List<RelationMetadata>();
}
