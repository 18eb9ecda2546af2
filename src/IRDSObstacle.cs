/*
 * Measures an obstacle's unrotated collider footprint and reports its velocity in its own local
 * frame for the driving AI. On Start, GetSize encloses all non-trigger child colliders while the
 * transform is briefly moved to the origin with zero rotation. GetObstacleSize uses that box to
 * place a child "Center" object and store width (x) and depth (z). A Rigidbody is then sought on
 * this object or its nearest ancestor. Without one, or when flagged static, speed stays zero and
 * the component disables itself so FixedUpdate stops.
 */
using UnityEngine;

public class IRDSObstacle : MonoBehaviour {

		[Tooltip("Is this object static? this reduces a bit the calculations")]
		public bool isStatic;
		public bool hitObject;
		[HideInInspector]
		public int obstacleIndex;

		private GameObject _center;
		private Transform _myTransform;

		private Vector3 _speed;
		private Rigidbody body;

		private float _carDepth;
		private float _carWidth;

		public Transform MyTransform {
				get {
						return _myTransform;
				}
		}

		public Vector3 Speed {
				get {
						return _speed;
				}

		}

		public Transform Center {
				get {
						return _center.transform;
				}
		}

		public float CarDepth {
				get {
						return _carDepth;
				}
		}

		public float CarWidth {
				get {
						return _carWidth;
				}
		}

		private void Start ()
		{
				_myTransform = transform;
				body = GetComponent<Rigidbody> ();

				// _myTransform must be set before this call, because the size methods read it
				// through MyTransform.
				GetObstacleSize ();

				if (body == null && _myTransform.root != null) {

						// Walks up the parents and keeps the first Rigidbody found.
						Transform tr = _myTransform.parent;
						while (tr != null) {
								body = tr.GetComponent<Rigidbody> ();
								if (body) {
										break;
								}
								tr = tr.parent;
						}
				}

				if (isStatic || body == null) {

						isStatic = true;
						_speed = Vector3.zero;
						enabled = false;
				}
		}


		//	We pass the speed in local coordinates, so that the driving AI only calculates in 2D
		private void FixedUpdate ()
		{

				if (body == null) {
						enabled = false;
						return;
				}

				_speed = _myTransform.InverseTransformDirection (body.velocity);
		}

		private void GetObstacleSize ()
		{

				//	we get the size of the obstacle without rotation and position, so we get the size and center right

				Bounds bounds = GetSize ();
		
				Quaternion orgRotation = MyTransform.rotation;
				Vector3 orgPosition = MyTransform.position;
		
				MyTransform.rotation = Quaternion.Euler (Vector3.zero);
				MyTransform.position = Vector3.zero;
		
				_center = new GameObject ();
				_center.transform.position = Vector3.zero;
				_center.transform.eulerAngles = Vector3.zero;
				// The center is placed while this transform sits at the origin unrotated, so after
				// parenting its local position equals the bounds center offset.
				_center.transform.position = bounds.center;
				_center.transform.parent = MyTransform;

				_center.name = "Center";
		
				_carDepth = bounds.size.z;
				_carWidth = bounds.size.x;
		
				//	we restore rotation and position before exiting
		
				MyTransform.rotation = orgRotation;
				MyTransform.position = orgPosition;	
		
		}
		//	we get the size of the obstacle without rotation and position
		private Bounds GetSize ()
		{	
				Bounds bounds;
				Quaternion orgRotation = MyTransform.rotation;
				Vector3 orgPosition = MyTransform.position;
				MyTransform.rotation = Quaternion.Euler (Vector3.zero);
				MyTransform.position = Vector3.zero;
		
				// The box starts as a point at the origin, so the result always contains the
				// object's pivot.
				bounds = new Bounds (MyTransform.position, Vector3.zero); 
		
				Collider[] colliders = GetComponentsInChildren<Collider> ();

				foreach (Collider c in colliders) {
						// Trigger volumes are skipped so sensors do not enlarge the measured size.
						if (c.isTrigger)	
								continue;	
		
						bounds.Encapsulate (c.bounds); 
				}

				MyTransform.rotation = orgRotation;
				MyTransform.position = orgPosition;	
		
				return bounds;
		}
}
