/*
 * Each frame, this keeps the object over its hierarchy root at the height offset it started with.
 * Start caches the transforms and the starting local position, and Update uses them.
 */
using UnityEngine;

public class IRDSCameraPosition : MonoBehaviour
{
		public float height;
		public float heightDamping;
		public float rotationDamping;
		public float distance;

		public int fieldOfView = 50;  //FOV
		public int minFieldOfView = 55;
		public int maxFieldOfView = 72;
		public float fieldOfViewChangeSpeedMultiplier = 1f;
		Vector3 originalPos;
		Transform rootTransform;
		Transform myTransform;

		public Vector3 distanceSides = Vector3.zero;
		public float sidesDamping;
		public bool getRotationFromWaypoints;

		public float Height
		{
				get { return height; }
				set { height = value; }
		}

		public float HeightDamping
		{
				get { return heightDamping; }
				set { heightDamping = value; }
		}

		public float RotationDamping
		{
				get { return rotationDamping; }
				set { rotationDamping = value; }
		}

		public float Distance
		{
				get { return distance; }
				set { distance = value; }
		}

		// Use this for initialization
		void Start()
		{
				// Only the y of this is used later, added to the root's world y. For example, a
				// local y of 2 over a root at y 10 places the object at y 12.
				originalPos = transform.localPosition;
				rootTransform = transform.root;
				myTransform = transform;
		}

		// Update is called once per frame
		void Update()
		{
				// A zero distance leaves the object where it is. Any other value, of any sign,
				// triggers the repositioning.
				if (distance != 0)
				{


						// Copying x and z from the root drops any horizontal offset the object
						// had.
						myTransform.position = new Vector3(rootTransform.position.x, rootTransform.position.y + originalPos.y, rootTransform.position.z);
				}
		}
}
