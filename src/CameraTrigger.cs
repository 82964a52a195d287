/*
 * Moves or bounds the game camera while the current observer stands inside this object's 2D
 * collider, and saves its settings to XML. Update tests the observer's position against the
 * collider every frame, and SetTrigger turns that into one enter action and one exit action per
 * crossing. On enter it can lock the tracker to a point and add a boundary rectangle. On exit or
 * disable it undoes the enabled options. Export and Import write and read the same fields plus the
 * BoxCollider2D size and offset.
 */
using System.Xml.Linq;
using UnityEngine;

public class CameraTrigger : MonoBehaviour, IXml {
	/// <summary>
	/// True while the observer is inside. It makes the enter and exit branches run once per
	/// crossing instead of every frame.
	/// </summary>
	bool triggered;

	[Header("Limit Boundary")]
	public bool limitBoundary;
	/// <summary>
	/// The zone sides are offsets from this object's position, and each is pushed 3 units outward
	/// before use. With the defaults, the corners are position+(-7,-7) and position+(7,7), a 14 by
	/// 14 area.
	/// </summary>
	public float zoneLeftSide = -4f; // limiting
	public float zoneRightSide = 4f; // limiting
	public float zoneUpSide = 4f; // limiting
	public float zoneDownSide = -4f; // limiting

	[Header("Move Camera")]
	public bool lockPosition;
	/// <summary>
	/// The camera locks to transform.position + lockOffset. Export and Import keep only x and y, so
	/// z comes back as 0.
	/// </summary>
	public Vector3 lockOffset = new Vector3(6, 1.375f, 0);

	Collider2D currentCollider2D;

	// Assigns current collider2D.
	void Awake() {
		currentCollider2D = GetComponent<Collider2D>();
	}

	// Attempts to set this trigger when inside trigger.
	void Update() {
		if (GameCamera.Instance == null || GameCamera.Instance.Observer == null) return;
		// Only the observer's pivot point is tested, not its collider. Partly overlapping does not
		// count as inside.
		if (currentCollider2D.OverlapPoint(GameCamera.Instance.Observer.transform.position)) {
			SetTrigger(true);
		} else {
			SetTrigger(false);
		}
	}

	void OnDrawGizmos() {
		if (lockPosition) {
			Gizmos.DrawWireSphere(transform.position + lockOffset, 0.2f);
		}
		if (limitBoundary) {
			// These corners use the same widened values as SetBoundaryRestriction, so the drawn
			// rectangle matches the applied limit.
			Vector3 offsetDownLeft = transform.position + new Vector3(zoneLeftSide - 3, zoneDownSide - 3);
			Vector3 offsetUpRight = transform.position + new Vector3(zoneRightSide + 3, zoneUpSide + 3);
			Gizmos.DrawLine(new Vector3(offsetDownLeft.x, offsetDownLeft.y), new Vector3(offsetDownLeft.x, offsetUpRight.y));
			Gizmos.DrawLine(new Vector3(offsetDownLeft.x, offsetDownLeft.y), new Vector3(offsetUpRight.x, offsetDownLeft.y));
			Gizmos.DrawLine(new Vector3(offsetUpRight.x, offsetUpRight.y), new Vector3(offsetDownLeft.x, offsetUpRight.y));
			Gizmos.DrawLine(new Vector3(offsetUpRight.x, offsetUpRight.y), new Vector3(offsetUpRight.x, offsetDownLeft.y));
		}
	}

	// Try to reset camera on disable.
	void OnDisable() {
		// Disabling while triggered releases the lock and the boundary. If the trigger is not
		// triggered, nothing happens.
		SetTrigger(false);
	}

	// Sets this trigger.
	void SetTrigger(bool value) {
		// This returns before touching triggered, so a missing camera or tracker delays the enter
		// action until they exist.
		if (!GameCamera.Instance || !GameCamera.Instance.targetTracker) return;
		
		// on enter
		if (value && !triggered) {
			triggered = true;
			if (lockPosition) {
				GameCamera.Instance.targetTracker.LockPosition(transform.position + lockOffset);
			}
			if (limitBoundary) {
				// Uses restriction index 2. GameCamera sets index 0 for the floor's own boundary,
				// so the two are passed as separate entries.
				GameCamera.Instance.targetTracker.SetBoundaryRestriction(2,
					transform.position + new Vector3(zoneLeftSide - 3, zoneDownSide - 3),
					transform.position + new Vector3(zoneRightSide + 3, zoneUpSide + 3)
				);
			}
		}
		// on exit
		else if (!value && triggered) {
			triggered = false;
			if (lockPosition) {
				GameCamera.Instance.targetTracker.UnlockPosition();
			}
			if (limitBoundary) {
				GameCamera.Instance.targetTracker.ResetBoundaryRestriction(2);
			}
		}
	}

	/// <summary>
	/// Each pair is packed into one vector: lr holds (left, right) and ud holds (down, up). A
	/// BoxCollider2D must be on this object, because its size and offset are read.
	/// </summary>
	public XElement Export() {
		XElement result = new XElement("cameraTrigger");
		result.Add(new XElement("limitBoundary", $"{limitBoundary}"));
		result.Add(new XElement("lr", $"{BratavexUtility.Vector2ToString(new Vector2(zoneLeftSide, zoneRightSide))}"));
		result.Add(new XElement("ud", $"{BratavexUtility.Vector2ToString(new Vector2(zoneDownSide, zoneUpSide))}"));
		result.Add(new XElement("lockPosition", $"{lockPosition}"));
		result.Add(new XElement("targetOffset", $"{BratavexUtility.Vector2ToString((Vector2)lockOffset)}"));

		BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
		XElement element = new XElement("collider");
		element.Add(new XElement("size", $"{BratavexUtility.Vector2ToString(boxCollider2D.size)}"));
		element.Add(new XElement("offset", $"{BratavexUtility.Vector2ToString(boxCollider2D.offset)}"));
		result.Add(element);
		return result;
	}

	/// <summary>
	/// Expects the parent element that holds a cameraTrigger child, not the cameraTrigger element
	/// itself. bool.Parse reads the "True"/"False" text written by Export.
	/// </summary>
	public void Import(XElement element) {
		var cameraTriggerElement = element.Element("cameraTrigger");

		limitBoundary = bool.Parse(cameraTriggerElement.Element("limitBoundary").Value);
		Vector2 lr = BratavexUtility.ParseToVector2(cameraTriggerElement.Element("lr").Value);
		Vector2 ud = BratavexUtility.ParseToVector2(cameraTriggerElement.Element("ud").Value);
		// This unpacks in the same order Export packed: x is left or down, y is right or up.
		zoneLeftSide = lr.x;
		zoneRightSide = lr.y;
		zoneDownSide = ud.x;
		zoneUpSide = ud.y;
		
		lockPosition = bool.Parse(cameraTriggerElement.Element("lockPosition").Value);
		lockOffset = BratavexUtility.ParseToVector2(cameraTriggerElement.Element("targetOffset").Value);

		BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
		var collider = cameraTriggerElement.Element("collider");
		Vector2 size = BratavexUtility.ParseToVector2(collider.Element("size").Value);
		Vector2 offset = BratavexUtility.ParseToVector2(collider.Element("offset").Value);
		boxCollider2D.size = size;
		boxCollider2D.offset = offset;
	}
}
