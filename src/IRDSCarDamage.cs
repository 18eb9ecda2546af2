/*
 * Deforms a car when it collides and restores it on demand: mesh vertices, collider meshes and
 * child transforms are pushed away from the impact point, while sliding contact plays sparks and
 * raises the scratch volume. Start gathers the targets and snapshots their original vertices,
 * local positions and euler angles. Every later step reads these snapshots by the same index, so
 * each target array must keep its length and order. OnCollisionEnter averages the contact forces,
 * adds to totalDamage and deforms every target. While repair is true, Update eases each target
 * back toward its snapshot until none report pending work, then clears repair and totalDamage.
 */
using UnityEngine;
public class IRDSCarDamage : MonoBehaviour
{
	/// <summary>
	/// Holds a snapshot of one mesh's vertex array, indexed in parallel with the mesh filter or
	/// collider it was taken from.
	/// </summary>
	private class Vertices
	{	
		public Vector3[] position;		
	}
	
	/// Mesh should regenate?
	public bool repair = false;
	
	public bool GetRepair()
	{
		return repair;
	}
	
	public void SetRepair(bool Value)
	{
		repair = Value;
	}
		/// the max possible distance the mesh can mode
	public float maxMoveDelta = 1.0f;
	public float GetMaxMoveDelta()
	{
		return maxMoveDelta;
	}
	
	public void SetMaxMoveDelta(float Value)
	{
		maxMoveDelta = Value;
	}
		/// the max noise that can be applied to a mesh
	public float maxNoiseDeform = 0.05f;
	public float GetMaxNoiseDeform()
	{
		return maxNoiseDeform;
	}
	
	public void SetMaxNoiseDeform(float Value)
	{
		maxNoiseDeform = Value;
	}
	/// Y damp
	public float YforceDamp = 0.1f;
	
	public float GetYForceDamp()
	{
		return YforceDamp;
	}
	
	public void SetYForceDamp(float Value)
	{
		YforceDamp = Value;
	}
	/// demolution range
	public float demolutionRange = 0.5f;	
	public float GetDemolutionRange()
	{
		return demolutionRange;
	}
	
	public void SetDemolutionRange(float Value)
	{
		demolutionRange = Value;
	}
	
	/// the max possible angle the mesh can rotate
	public float maxRotationDelta = 0.1f;
	public float GetMaxRotationDelta()
	{
		return maxRotationDelta;
	}
	
	public void SetMaxRotationDelta(float Value)
	{
		maxRotationDelta = Value;
	}
	
	
	
	/// how strong the contact point forces must be to deform the mesh
	public float minForce;	
	public float GetMinForce()
	{
		return minForce;
	}
	
	public void SetMinForce(float Value)
	{
		minForce = Value;
	}
	
	
	/// <summary>
	/// Serves both as the interpolation fraction per repair step and as the distance below which a
	/// vertex or transform snaps exactly back to its snapshot.
	/// </summary>
	public float repairDelta = 0.05f;	
	public float GetRepairDelta()
	{
		return repairDelta;
	}
	
	public void SetRepairDelta(float Value)
	{
		repairDelta = Value;
	}	
	/// if you have a list of prefabs with different meshes which are attached to that huge instance, assign them here
	public Transform optionalMeshList;
	
	public Transform GetOptionalMeshList()
	{
		return optionalMeshList;
	}
	
	public void SetOptionalMeshList(Transform Value)
	{
		optionalMeshList = Value;
	}
	/// in case of meshcolliders, it must be optional assigned here, because you cannot grab the vertices of a collider	
	public MeshCollider[] optionalColliderList;
	public MeshCollider[] GetOptionalColliderList()
	{
		return optionalColliderList;
	}
	
	
	public void SetOptionalColliderList(MeshCollider[] Value)
	{
		optionalColliderList = Value;
	}
	
	/// in case you dont want to move the mesh vertices, which is more precise but uses more recources, you can move the prefabs instead, but have a less precise behaviour. 
	/// therefor you need a list of prefabs targeted by this script 			
	public Transform[] optionalTransformList;
	public Transform[] GetOptionalTransformList()
	{
		return optionalTransformList;
	}
	
	public void SetOptionalTransformList(Transform[] Value)
	{
		optionalTransformList = Value;
	}
	
	/// <summary>
	/// The target arrays and the snapshot arrays below are parallel: entry i of a snapshot belongs
	/// to entry i of the matching target array.
	/// </summary>
	private MeshFilter[] meshfilters;
	private MeshCollider[] meshColliders;
	private Transform[] transforms;
	private Vertices[] originalMeshFilters;
	private Vertices[] originalColliders;
	private Mesh[] originalColliderMeshes;
	private Vector3[] originalTransformsPosition;
	private Vector3[] originalTransformsRotation;
	private Transform myTransform;
	/// <summary>
	/// Half of each extent bounds a deformed transform's local position on that axis in
	/// OnTransformForce, so with the default of zero a pushed transform is clamped to its parent's
	/// origin.
	/// </summary>
	public float carWidth;
	public float carDepth;
	public float carHeight;	
	void Start()
	{
		// Finds a skidmarks object in the scene so the sparks system can be taken from it when
		// none is assigned.
		IRDSSkidmarks skids = FindObjectOfType(typeof(IRDSSkidmarks)) as IRDSSkidmarks;
		
		GetSparksParctileSystem(skids);
		
		myTransform = transform;
		
		sound = myTransform.root.GetComponent<IRDSSoundController>();
		
		// Mesh filters come from the children of the optional mesh list when one is set, otherwise
		// from this object's own children.
		if (optionalMeshList != null)
		{
			meshfilters = optionalMeshList.GetComponentsInChildren<MeshFilter>();
		}else
		{
			meshfilters = GetComponentsInChildren<MeshFilter>();
		}		
		
		originalMeshFilters = new Vertices[meshfilters.Length];
		
		for (int i=0; i<meshfilters.Length; i++)
		{
			originalMeshFilters[i] = new Vertices();
			// Reading .mesh gives each filter its own mesh instance, and its vertices at start
			// become the shape that repair returns to.
			originalMeshFilters[i].position = meshfilters[i].mesh.vertices;			
		}
		
		// Only the first entry is checked, so any non-empty optional list whose first element is
		// set replaces the automatic search.
		if (optionalColliderList != null && optionalColliderList.Length > 0 && optionalColliderList[0] != null)
		{
			meshColliders = optionalColliderList;
		}else
		{
			meshColliders = GetComponentsInChildren<MeshCollider>();	
		}		
		
		
		if (meshColliders != null)
		{
			originalColliders= new Vertices[meshColliders.Length];
			originalColliderMeshes = new Mesh[meshColliders.Length];
			
			for (int i=0; i<meshColliders.Length; i++)
			{
				originalColliders[i] = new Vertices();
				originalColliders[i].position = meshColliders[i].sharedMesh.vertices;			
				// The original mesh reference is kept so later passes never destroy it when they
				// swap in rebuilt copies.
				originalColliderMeshes[i] = meshColliders[i].sharedMesh;
			}
			
		}			
		
		if (optionalTransformList != null && optionalTransformList.Length > 0 && optionalTransformList[0] != null)
		{
			transforms = optionalTransformList;
		}else
		{
			// GetComponentsInChildren also returns this object's own transform, so the fallback
			// list includes it.
			transforms = GetComponentsInChildren<Transform>();
		}
		
		originalTransformsPosition = new Vector3[transforms.Length];
		originalTransformsRotation = new Vector3[transforms.Length];
		
		for (int i=0; i<transforms.Length; i++)
		{
			// Null entries are skipped and keep a zero snapshot.
			if (transforms[i])
			{
				originalTransformsPosition[i] = transforms[i].localPosition;
				originalTransformsRotation[i] = transforms[i].localEulerAngles;
			}
		}
	}
	
	// when there is no sparks particle system assigned to this script, try to find it in assigned skidmarks prefab 
	void GetSparksParctileSystem(IRDSSkidmarks skids)
	{
		if ((skids != null) && (sparksShuriken == null))
		{
			Transform sparks = skids.transform.Find("Sparks");
			
			if (sparks != null)
			{
				sparksShuriken = sparks.GetComponent<ParticleSystem>();
			}
		}
	}
	/// the sparks particle system played while scratching
	public ParticleSystem sparksShuriken;
	/// the maximum size of particles are calculate this way: totalDamage*maxParticleSizeFactor	
	public float maxParticleSizeFactor = 5000f;
	/// the maximum energy of particles are calculate this way: totalDamage*maxParticleEnergyFactor	
	public float maxParticleEnergyFactor = 5000f;	
	// the maximum energy of particles
	public float maxMaxEnergy = 0.75f;
	// the maximum size of particles	
	public float maxMaxSize = 0.1f;	
	// min time interval for sparks
	public float sparksTime = 0.1f;
	/// the maximum energy of Sparks Particle system
	public float sparksShurikenSpeedFactor = 5000f;
	/// the lower bound of the sparks particle count 
	public int minSparkShurikenParticles = 10;
	/// the upper bound of the sparks particle count
	public int maxSparkShurikenParticles = 100;	
	void Update()
	{
		actionTime += Time.deltaTime;
		
		// Skips all scratch decay and repair work while the game is paused.
		if (Time.timeScale != 0f)
		{
			if(sound != null)
			{
				// Scratch volume falls by 0.1 each frame, and OnCollisionStay adds 0.11 per
				// sliding contact, so the sound only holds while scraping continues.
				sound.scratchVolume = sound.scratchVolume-0.1f;
			}
		
			if(repair)
			{	
				// Each flag records whether any target of that kind is still away from its
				// snapshot after this frame's step.
				bool meshesPending = false;
				bool collidersPending = false;
				bool transformsPending = false;
				
				for (int i=0; i<meshfilters.Length; i++)
				{
					bool pending = onMeshRepair(meshfilters[i].mesh, meshfilters[i].transform, originalMeshFilters[i].position);
					
					if (pending)
					{
						meshesPending = true;
					}
				}
				
				
				for (int i=0; i<meshColliders.Length; i++)
				{
					// The repaired shape is built on a fresh mesh copied from the collider's
					// current one, then assigned back as the collider's sharedMesh.
					Mesh sharedMesh = new Mesh();
					
					sharedMesh.vertices = meshColliders[i].sharedMesh.vertices;
					sharedMesh.triangles = meshColliders[i].sharedMesh.triangles;
					
					bool pending = onMeshRepair(sharedMesh, meshColliders[i].transform, originalColliders[i].position);
					
					if (pending)
					{
						collidersPending = true;
					}
					// The previous mesh is destroyed only if it is a rebuilt copy, never the
					// original recorded in Start.
					if (meshColliders[i].sharedMesh != originalColliderMeshes[i])
					{
						Destroy(meshColliders[i].sharedMesh);
					}
					meshColliders[i].sharedMesh = sharedMesh;			
				}
				
				for (int i=0; i<transforms.Length; i++)
				{
					bool pending = onTransformRepair(transforms[i], originalTransformsPosition[i], originalTransformsRotation[i]);
					
					if (pending)
					{
						transformsPending = true;
					}
				}
				
				// Repair ends only when all three groups reached their snapshots in the same
				// frame, and the damage count is reset with it.
				if (!meshesPending && !collidersPending && !transformsPending)
				{
					repair = false;
					totalDamage = 0;
				}
				
			}
		}
	}
	
	private bool once = false;		
	private float actionTime = 0;
	private float nextActionT = 0;
	public float lastSparksTime = 0;
	private IRDSSoundController sound;
	public bool disableDamage = false;
	
	void OnCollisionStay(Collision collision)
	{
		if (Time.timeScale != 0f)
		{
		
			if (collision.contacts.Length > 0)
			{
				// Only the first contact's layers are tested. For example, a collider on layer 8
				// gives 1<<8 = 256, and if that bit is set in ignoreLayer the whole collision is
				// ignored.
				if (((1 << collision.contacts[0].otherCollider.gameObject.layer) & ignoreLayer.value) > 0 
					|| ((1 << collision.contacts[0].thisCollider.gameObject.layer) & ignoreLayer.value) > 0)
				{
					return;
				}
				
			
				// Accumulates across contacts and is not reset per contact, so each later contact
				// is tested with the running sum.
				Vector3 scratchForce = Vector3.zero;
				for (int i = 0; i< collision.contacts.Length; i++)
				{
					Collider otherCollider = collision.contacts[i].otherCollider;
					Collider thisCollider = collision.contacts[i].thisCollider;
					
					// Wheel contacts on either side and capsule colliders on this car are left out
					// of scraping.
					if (otherCollider.GetType() != typeof(WheelCollider) && thisCollider.GetType() != typeof(WheelCollider) && thisCollider.GetType() != typeof(CapsuleCollider))
					{				
						if (thisCollider.attachedRigidbody != null)
						{
							// This car's velocity at the point minus the other body's velocity
							// gives the relative sliding velocity.
							scratchForce += thisCollider.attachedRigidbody.GetPointVelocity(collision.contacts[i].point);
						}
						if (collision.contacts[i].otherCollider != null && collision.contacts[i].otherCollider.attachedRigidbody != null)
						{
							scratchForce -= collision.contacts[i].otherCollider.attachedRigidbody.GetPointVelocity(collision.contacts[i].point);
						}
						
						// Equals 1 when the sliding velocity lies along the surface and 0 when it
						// points along the contact normal. Velocity at 60° to the normal gives 1 -
						// 0.5 = 0.5.
						float scratchFactor = 1f-Mathf.Abs(Vector3.Dot(scratchForce.normalized, collision.contacts[i].normal));
						float sqrMagnitude = scratchForce.sqrMagnitude;
						
						// Requires mostly tangential motion and a relative speed above about 1.73
						// units per second (squared magnitude 3).
						if (Mathf.Abs(scratchFactor) > 0.5f && sqrMagnitude > 3f)
						{
							if (sound != null)
							{
								sound.scratchVolume = sound.scratchVolume + 0.11f;
							}
							
							// Sparks fire at most once per sparksTime seconds, at the first
							// qualifying contact.
							if (Time.time - lastSparksTime > sparksTime && sparksShuriken != null)
							{
								// Turns the particle system's forward axis opposite to the sliding
								// direction.
								Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, -scratchForce.normalized);
								Vector3 point = collision.contacts[i].point;
								
								if (sparksShuriken != null)
								{
									sparksShuriken.transform.position = point;
									sparksShuriken.transform.rotation = rotation;
									
									sparksShuriken.Play();							
									lastSparksTime = Time.time;
								}
							}
						}
					}
				}
			}
		}
	}
	public LayerMask ignoreLayer;
	public void OnCollisionEnter( Collision collision)
	{
		if (Time.timeScale != 0f)
		{
			if (collision.contacts.Length > 0)
			{
				if (((1 << collision.contacts[0].otherCollider.gameObject.layer) & ignoreLayer.value) > 0 
					|| ((1 << collision.contacts[0].thisCollider.gameObject.layer) & ignoreLayer.value) > 0)
				{
					return;
				}
				
		
				Vector3 force = Vector3.zero;
				Vector3 point = Vector3.zero;
				Vector3 scratchForce = Vector3.zero;
				int forceCounter = 0;
				for (int i = 0; i< collision.contacts.Length; i++)
				{
					Collider otherCollider = collision.contacts[i].otherCollider;
					Collider thisCollider = collision.contacts[i].thisCollider;
					// The whole collision's relative velocity is used for every contact, so each
					// counted contact adds the same base push.
					Vector3 relativeVelocity = collision.relativeVelocity;
					
					// Unlike OnCollisionStay, capsule colliders are not excluded here.
					if (otherCollider.GetType() != typeof(WheelCollider) && thisCollider.GetType() != typeof(WheelCollider))
					{				
						if (thisCollider.attachedRigidbody)
						{
							scratchForce += thisCollider.attachedRigidbody.GetPointVelocity(collision.contacts[i].point);
						}
						if (collision.contacts[i].otherCollider != null && collision.contacts[i].otherCollider.attachedRigidbody != null)
						{
							scratchForce -= collision.contacts[i].otherCollider.attachedRigidbody.GetPointVelocity(collision.contacts[i].point);
						}
						
						float dot = Vector3.Dot(scratchForce.normalized, collision.contacts[i].normal);						
						// Weakens hits whose normal is along the car's up axis. A ground hit with
						// the normal equal to up gives 1 - 1 = 0, which is clamped up to
						// YforceDamp (0.1 by default). A side hit gives 1.
						float YfactorFrom0to1 = Mathf.Clamp(1f - Mathf.Abs(Vector3.Dot(myTransform != null ? myTransform.up : transform.up, collision.contacts[i].normal)), YforceDamp, 1f);
						
						force += relativeVelocity * YfactorFrom0to1 * 0.2f;
						point += collision.contacts[i].point;
						forceCounter++;
						
						// A contact whose sliding velocity is not along its normal adds a small
						// scratch push and counts twice. This weights both the averaged force and
						// the averaged point toward it.
						if (dot < 0.1f)
						{
							force += scratchForce * YfactorFrom0to1 * 0.01f;
							point += collision.contacts[i].point;
							forceCounter++;
						}
					}
				}
				
				// For example, two contacts where one also scratches give forceCounter 3, so force
				// and point become the means of three entries.
				force /= forceCounter;					
				point /= forceCounter;	
				
				float sqrMagnitude = force.sqrMagnitude;
				{				
					// Compares squared values to avoid a square root. minForce 2 requires a
					// squared magnitude above 4. disableDamage blocks all deformation and damage
					// counting here.
					if (!disableDamage && sqrMagnitude > minForce*minForce)	
					{
						
						// Damage grows by the squared averaged force, not its length.
						totalDamage += sqrMagnitude;
						
						if (meshfilters != null)
						{
							for (int i = 0; i < meshfilters.Length; i++)
							{
								if (meshfilters[i] != null)
								{
									// Every mesh filter gets the same averaged point and force,
									// and each converts them into its own local space.
									OnMeshForce(meshfilters[i].mesh, meshfilters[i].transform, point, force, originalMeshFilters[i].position);
								}
							}
						}
	
						
						if (meshColliders != null)
						{
							for (int i = 0; i < meshColliders.Length; i++)
							{
								if (meshColliders[i] != null)
								{
									Mesh sharedMesh = new Mesh();
									
									sharedMesh.vertices = meshColliders[i].sharedMesh.vertices;
									sharedMesh.triangles = meshColliders[i].sharedMesh.triangles;
									
									OnMeshForce(sharedMesh, meshColliders[i].transform, point, force, originalColliders[i].position);
									
									if (meshColliders[i].sharedMesh != originalColliderMeshes[i])
									{
										Destroy(meshColliders[i].sharedMesh);
									}
									meshColliders[i].sharedMesh = sharedMesh;
								}		
							}
						}
	
						if (transforms != null)
						{
							for (int i = 0; i < transforms.Length; i++)
							{
								if (transforms[i] != null)
								{
									// Transforms receive the raw contact list rather than the
									// averaged point, and test each contact against their own
									// pivot.
									OnTransformForce(transforms[i], collision.contacts, force, originalTransformsPosition[i], originalTransformsRotation[i]);
								}
							}
						}
					}
					
					// The crash sound depends only on the averaged force, so it plays even when
					// damage is disabled or the hit is below minForce.
					if (sqrMagnitude > 1f)
					{
						CrashSound(collision);
					}
				}
			}
		}
	}
	
	/// the accumulated damage
	public float totalDamage = 0f;
	
	void CrashSound(Collision collInfo)
	{
		if (enabled)
		{
			if (collInfo.contacts.Length > 0)
			{
				// Speed maps to 0..1 at 0.08 per unit, so 10 units per second gives 0.8.
				float strength = Mathf.Clamp01(collInfo.relativeVelocity.magnitude * 0.08f);
				
				// Head-on hits keep full strength; a grazing hit with a dot of 0 keeps only 30%.
				strength *= Mathf.Clamp01(0.3f + Mathf.Abs(Vector3.Dot(collInfo.relativeVelocity.normalized, collInfo.contacts[0].normal)));
								
				// Maps the result into 0.5..1. The 10 units per second head-on example gives
				// 0.8*0.5+0.5 = 0.9.
				strength = strength * 0.5f + 0.5f;
				
				if (sound != null && sound.enabled)
				{
					sound.Crash(strength);
				}
			}
		}
	}
	
	public void OnMeshForce(Mesh Meshes, Transform thisTransform, Vector3 originPos, Vector3 force, Vector3[] orgMesh)
	{
		
		Vector3[] meshVertices = Meshes.vertices;
		
		Matrix4x4 transformMatrix = thisTransform.worldToLocalMatrix;			
		
		// Moves the world impact point into the mesh's local space so it can be compared with the
		// vertex positions.
		Vector3 localPos = transformMatrix.MultiplyPoint3x4(originPos);
		
		Vector3 localForce = thisTransform.InverseTransformDirection(force);		
		
		// One random offset is drawn per call and added to every affected vertex, so the whole
		// dent shifts together.
		Vector3 MeshNoise = UnityEngine.Random.onUnitSphere * maxNoiseDeform;
		
		for (int n=0; n < meshVertices.Length; n++)
		{
			float localSqrMagnitude = (localPos - meshVertices[n]).sqrMagnitude;	
			
			if (localSqrMagnitude < demolutionRange * demolutionRange)
			{				
				// The push falls off linearly with distance. With demolutionRange 0.5, a vertex
				// 0.25 away receives half of localForce.
				meshVertices[n] += localForce * (demolutionRange-Mathf.Sqrt(localSqrMagnitude))/demolutionRange + MeshNoise;							
				
				
				// Displacement is measured from the snapshot, so orgMesh must hold at least as
				// many entries as this mesh has vertices.
				Vector3 deltaMoveDiff = meshVertices[n] - orgMesh[n];
				if (maxMoveDelta > 0f && deltaMoveDiff.sqrMagnitude > (maxMoveDelta * maxMoveDelta))
				{
					// Limits the total displacement to maxMoveDelta (zero disables the limit). The
					// noise is added after the limit, so a vertex can end up to maxNoiseDeform
					// further away.
					meshVertices[n] = orgMesh[n] + deltaMoveDiff.normalized * maxMoveDelta + MeshNoise;
				}
			}
			
			
			
		}	
		Meshes.vertices = meshVertices;
		// Only the bounds are refreshed; normals keep their old values.
		Meshes.RecalculateBounds();		
	}
	
	public void OnTransformForce(Transform thisTransform, ContactPoint[] originPos, Vector3 force, Vector3 orgTransformPosition, Vector3 orgTransformAngle)
	{
		
		bool setOnce = false;
		
		if (!setOnce)
		{
			Vector3 localForce = thisTransform.InverseTransformDirection(force);		
	
			for (int n=0; n < originPos.Length; n++)
			{
				// Wheel contacts on this side never move transforms.
				if (originPos[n].thisCollider is WheelCollider)
				{
					continue;
				}	
				Vector3 localPos = thisTransform.InverseTransformPoint(originPos[n].point);
				
	
				// Distance is measured from the transform's pivot in its own local space, so only
				// contacts within demolutionRange of the pivot count.
				if (localPos.magnitude < demolutionRange)
				{
					setOnce = true;
					
					// Each in-range contact pushes again, so several close contacts compound
					// before the limits below apply.
					thisTransform.localPosition += localForce * (demolutionRange-localPos.magnitude)/demolutionRange;
					
					float x = Mathf.Clamp(thisTransform.localPosition.x, -carWidth/2, carWidth/2);
					float y = Mathf.Clamp(thisTransform.localPosition.y, -carHeight/2, carHeight/2);
					float z = Mathf.Clamp(thisTransform.localPosition.z, -carDepth/2, carDepth/2);
					thisTransform.localPosition = new Vector3(x,y,z);
					
					// Limits the total offset from the snapshot position to maxMoveDelta.
					Vector3 localPosDiff = thisTransform.localPosition - orgTransformPosition;
					if (localPosDiff.magnitude > maxMoveDelta)
					{
						thisTransform.localPosition = orgTransformPosition + localPosDiff.normalized*maxMoveDelta;
					}					
					
					
					Vector3 localAngle = thisTransform.localEulerAngles;
					
					// The same local force vector is added to the euler angles in degrees, scaled
					// by the same falloff as the position push.
					localAngle += localForce * (demolutionRange-localPos.magnitude)/demolutionRange;
					thisTransform.localEulerAngles = localAngle;
					
					
					Vector3 localAngleDiff = localAngle - orgTransformAngle;
					// Limits the euler-angle offset from the snapshot to maxRotationDelta degrees.
					if (localAngleDiff.magnitude > maxRotationDelta)
					{
						thisTransform.localEulerAngles = orgTransformAngle + localAngleDiff.normalized*maxRotationDelta;
					}
					
					
				}		
			}
		}
	}
	
	/// if target prefab for meshfilters or optional target prefab for optionalMeshList has changed, use this method instead
	public bool onMeshRepair(Mesh Meshes, Transform thisTransform, Vector3[] orgMesh)
	{
		// Moves each vertex a repairDelta fraction of the way toward its snapshot using Slerp,
		// which blends direction and length separately. Vertices that end within repairDelta of
		// the snapshot snap onto it exactly. Returns true while any vertex is still farther away,
		// which keeps Update repairing.
		bool notDone = false;
		
		Vector3[] meshVertices = Meshes.vertices;
		for (int n=0; n < meshVertices.Length; n++)
		{
			meshVertices[n] = Vector3.Slerp(meshVertices[n], orgMesh[n], repairDelta);
			
			if ((meshVertices[n] - orgMesh[n]).magnitude > repairDelta)
			{
				notDone = true;
			}else
			{
				meshVertices[n] = orgMesh[n];		
			}
			
		}	
		Meshes.vertices = meshVertices;
		Meshes.RecalculateBounds();		
		
		return notDone;
	}
	
	/// if target prefabs are someway moved because of physics and not because of contact point deformation, this method can restore it
	public bool onTransformRepair(Transform thisTransform, Vector3 orgTransformPosition, Vector3 orgTransformAngle)
	{			
		bool notDone = false;
		
		Vector3 localAngle = thisTransform.localEulerAngles;
		
		// Wraps each angle above 180 into a negative value, so 350 becomes -10 before
		// interpolation.
		if (localAngle.x > 180f)
		{
			localAngle.x += -360f;
		}
		if (localAngle.y > 180f)
		{
			localAngle.y += -360f;
		}
		if (localAngle.z > 180f)
		{
			localAngle.z += -360f;
		}
		
		// The position and the angles each move a repairDelta fraction toward the snapshot per
		// call.
		thisTransform.localPosition = Vector3.Slerp(thisTransform.localPosition, orgTransformPosition, repairDelta);
		thisTransform.localEulerAngles = localAngle = Vector3.Slerp(localAngle, orgTransformAngle, repairDelta);
		
		Vector3 localPosDiff = thisTransform.localPosition - orgTransformPosition;
		Vector3 localAngleDiff = localAngle - orgTransformAngle;
		
		// Snaps exactly only when both the position and the angle offsets are within repairDelta;
		// otherwise it reports pending work.
		if (localPosDiff.magnitude > repairDelta || localAngleDiff.magnitude > repairDelta)
		{
			notDone = true;	
		}else
		{
			thisTransform.localPosition = orgTransformPosition;
			thisTransform.localEulerAngles = orgTransformAngle;
		}
		
		return notDone;
		
	}
	
}
