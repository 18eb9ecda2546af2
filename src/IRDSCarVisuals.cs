/*
 * Drives a car's per-frame cosmetic effects. It turns a steering-wheel object toward the steering
 * input, fades brake-light materials and lens flares with brake input, places wheel models and
 * callipers from suspension state, and emits skidmarks, smoke and surface particles through a
 * scene-wide IRDSSkidmarks object, along with exhaust backfire and nitro flames that have point
 * lights. Awake finds the skidmarks object and the simple-physics component, and Start builds the
 * flame instances, per-wheel history arrays and brake-light lookups that Update reads every frame.
 * The per-wheel arrays hold the previous emission's handle, position or time, so each new skid
 * segment or particle burst is chained to the last one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IRDSCarVisuals : MonoBehaviour {
	public GameObject steeringIRDSWheel;
	public float steeringIRDSWheelMaxAngle;
	public float frontTiresSkidmarksWidth = 0.275f;
	public float rearTiresSkidmarksWidth = 0.275f;
	public Transform[] brakeLightsTransform;
	/// <summary>
	/// Slot 0 holds one backfire system per IRDSBackFireFinder child. Slot 1 is added only when
	/// useBackFireForNitro is false and holds separate nitro systems.
	/// </summary>
	private List<ParticleSystem[]> backFireParticles;
	public float frontTiresSkidmarkOffset;
	public float rearTiresSkidmarkOffset;
	/// <summary>
	/// Start resizes this to one entry per wheel and fills it with a lateral offset whose sign
	/// depends on the wheel's side.
	/// </summary>
	private float[] skidMarkOffset = new float[4];
	public float skidSmokeThreshold = 0.15f;
	public float skidMarkThreshold = 0.1f;
	public float skidmarkOffsetMultiplier = 1.0f;
	public float skidEffectsThreshold = 0.5f;
	public bool useBackFireLight = true;
	public float particleMultiplier = 1.0f;
	public float lightMultiplier = 1.0f;
	public float lightRange = 3.6f;
	public Color backFireLightColor = new Color32 (255, 177, 0, 255);
	public float brakeIntensityRate = 0.20f;
	public Color brakeOffColor = Color.black;
	public Color brakeOnColor = Color.white;
	public bool useBackFireForNitro = true;
	public bool useNitroLight = true;
	public float nitroParticleMultiplier = 1.0f;
	public float nitroLightMultiplier = 1.0f;
	public float nitroLightRange = 3.6f;
	public Color nitroLightColor = new Color32 (255, 177, 0, 255);
	public bool activateNitroEffect = true;
	public bool activateBackFireEffect = true;
	/// <summary>
	/// Shader property written on brake-light materials. Start restores "_Intensity" if it is
	/// blank.
	/// </summary>
	public string propertyName = "_Intensity";
	private LensFlare[] brakeLightsFlare;
	private LensFlare[] LightsFlare;
	private IRDSCarControllInput carController;
	private IRDSDrivetrain drivetrain;
	/// <summary>
	/// Per-wheel handle returned by AddSkidMark and passed back into the next call. It is set to -1
	/// whenever the wheel stops leaving a mark.
	/// </summary>
	private int[] lastSkid;
	private Vector3[] lastSmoke;
	private Vector3[] lastGrass;
	private Vector3[] lastPowder;
	/// <summary>
	/// Time.time of each wheel's last skidmark, used to space marks at least one fixed step apart.
	/// The smoke and surface arrays below follow the same pattern, and lastEmitTimeOthers is set to
	/// -1 when the wheel is nearly still.
	/// </summary>
	private float[] lastEmitTime;
	private float[] lastEmitTimeSmoke;
	private float[] lastEmitTimeOthers;
	private IRDSSkidmarks skid;
	/// <summary>
	/// For each brake light, the index of its material slot that uses the emissive light shader, or
	/// 0 when none matches.
	/// </summary>
	private int[] brakeLightsIndex;
	private IRDSSoundController soundController;
	/// <summary>
	/// Shared by the backfire and the separate nitro flames, so a burst from either one resets the
	/// random delay for both.
	/// </summary>
	private float lastBackFireTime;
	/// <summary>
	/// Ramped up and down by brakeIntensityRate each frame and clamped to 0..5.
	/// </summary>
	private float brakeIntensity;
	/// <summary>
	/// Smoothed steering value, clamped to -1..1, that is applied to the steering-wheel object.
	/// </summary>
	private float lastSteering;
	private Camera mainCamera;
	public Light[] backFireLights;
	public ParticleSystem backfireSystem;

	public enum ShaderParameterType{
		Float,
		Color,
	}
	public ShaderParameterType shaderParameterType;
	public ParticleSystem nitroParticleSystem;
	public Light[] nitroLights;
	/// <summary>
	/// Indexed [physics material][emitter][wheel]. It holds the last particle position that
	/// addParticle returned, and Start shapes it to match skid.physicsMaterials.
	/// </summary>
	public List<List<Vector3[]>> lastPosition;
	/// <summary>
	/// One instance per wheel, created in Start only when the track material's first emitter has a
	/// shurikenTire prefab.
	/// </summary>
	public ParticleSystem[] tireSmoke;
	public bool useTireSmoke;
	public IRDSWheel[] wheels;
	public bool onOffBrakeLightsRenderers;
	public Renderer[] brakeLightRenderers;
	public bool useSimplePhysics;
	private IRDSSimplePhysics simplePhysics;

	public IRDSSkidmarks GetSkidmarks(){
		return skid;
	}

	public float GetVisualSteeringMaxAngle(){
		return steeringIRDSWheelMaxAngle;
	}

	public void SetVisualSteeringMaxAngle(float newVal){
		
		steeringIRDSWheelMaxAngle = newVal;
	}

	/// <summary>
	/// Runs before Start, so skid is ready when Start sizes the per-wheel tables. When no
	/// IRDSSkidmarks exists in the scene, skid stays null and every skid, smoke and surface effect
	/// is skipped.
	/// </summary>
	void Awake(){
		skid = GameObject.FindObjectOfType(typeof(IRDSSkidmarks)) as IRDSSkidmarks;

		simplePhysics = GetComponent<IRDSSimplePhysics>();
	}

	void Start () {
		if(propertyName == ""){
			propertyName = "_Intensity";
		}

		// Each IRDSBackFireFinder child marks one exhaust outlet, and its position and rotation
		// become the flame's pose.
		IRDSBackFireFinder[] backFireFinders = transform.GetComponentsInChildren<IRDSBackFireFinder>();

		backFireParticles = new List<ParticleSystem[]>();

		// The list ends up with one array, or two when nitro uses its own systems. BackFireVisual
		// indexes slot 1 only in that second case.
		backFireParticles.Add(new ParticleSystem[backFireFinders.Length]);
		if(useBackFireForNitro == false){
			backFireParticles.Add(new ParticleSystem[backFireFinders.Length]);
		}

		backFireLights = new Light[backFireFinders.Length];
		nitroLights = new Light[backFireFinders.Length];

		int cont = 0;

		if(backFireParticles.Count != 0){
		
			foreach(IRDSBackFireFinder item in backFireFinders){

				GameObject tempGO;

				// Without an assigned prefab, the flame is loaded from the
				// Efectos/BackFireParticles resource.
				if(backfireSystem == null){
					tempGO = Instantiate(Resources.Load("Efectos/BackFireParticles"), item.transform.position, item.transform.rotation) as GameObject;
				}else{
					tempGO = Instantiate(backfireSystem.transform.gameObject, item.transform.position, item.transform.rotation);
				}

				// The light child sits 0.2 units along the emitter's local z and starts disabled
				// at zero intensity. BackFireVisual switches it on during bursts.
				if(useBackFireLight){
					GameObject luz = new GameObject();
					luz.AddComponent<Light>();
					luz.transform.parent = tempGO.transform;
					luz.transform.localPosition = new Vector3(0f, 0f, 0.2f);
					luz.transform.localEulerAngles = Vector3.zero;
					backFireLights[cont] = luz.GetComponent<Light>();
					backFireLights[cont].type = LightType.Point;
					backFireLights[cont].range = lightRange;
					backFireLights[cont].color = backFireLightColor;
					backFireLights[cont].intensity = 0;
					backFireLights[cont].enabled = false;
				}

				backFireParticles[0][cont] = tempGO.GetComponent<ParticleSystem>();

				// Reparenting to the car makes the flame move with the body after it has been
				// placed at the outlet.
				backFireParticles[0][cont].transform.parent= transform;

				cont++;
			}
			if(useBackFireForNitro == false){
				cont = 0;
				foreach(IRDSBackFireFinder item in backFireFinders){
					
					GameObject tempGO;
					
					if(nitroParticleSystem == null){
						tempGO = Instantiate(Resources.Load("Efectos/BackFireParticles"), item.transform.position, item.transform.rotation) as GameObject;
					}else{
						tempGO = Instantiate(nitroParticleSystem.transform.gameObject, item.transform.position, item.transform.rotation);
					}

					if(useNitroLight){
						GameObject luz = new GameObject();
						luz.AddComponent<Light>();
						luz.transform.parent = tempGO.transform;
						luz.transform.localPosition = new Vector3(0f, 0f, 0.2f);
						luz.transform.localEulerAngles = Vector3.zero;
						nitroLights[cont] = luz.GetComponent<Light>();
						nitroLights[cont].type = LightType.Point;
						nitroLights[cont].range = nitroLightRange;
						nitroLights[cont].color = nitroLightColor;
						nitroLights[cont].intensity = 0;
						nitroLights[cont].enabled = false;
					}
					
					
					
					backFireParticles[1][cont] = tempGO.GetComponent<ParticleSystem>();
					backFireParticles[1][cont].transform.parent=transform;
					
					cont++;
				}	
			}
		}

		// Start expects IRDSCarControllInput, IRDSSoundController and IRDSDrivetrain on the same
		// GameObject. Every per-wheel array is sized from the controller's wheel count.
		carController = GetComponent(typeof(IRDSCarControllInput)) as IRDSCarControllInput;

		skidMarkOffset = new float[carController.wheels.Length];

		soundController=GetComponent(typeof(IRDSSoundController)) as IRDSSoundController;

		drivetrain = GetComponent(typeof(IRDSDrivetrain)) as IRDSDrivetrain;

		lastSkid=new int[carController.wheels.Length];
		lastSmoke=new Vector3[carController.wheels.Length];
		lastGrass=new Vector3[carController.wheels.Length];
		lastPowder=new Vector3[carController.wheels.Length];
		lastEmitTime=new float[carController.wheels.Length];
		lastEmitTimeOthers=new float[carController.wheels.Length];
		lastEmitTimeSmoke=new float[carController.wheels.Length];
		lastPosition = new List<List<Vector3[]>>();

		// Shapes lastPosition to match skid.physicsMaterials and their emitters, so the default
		// case in tireModelVisuals can index [materialIndex][y][i].
		if(skid != null){
			for(int y1 = 0; y1 < skid.physicsMaterials.Count; y1++){
				lastPosition.Add(new List<Vector3[]>());
				for(int y2 = 0; y2 < skid.physicsMaterials[y1].newParticlesEmitters.Count; y2++){
					lastPosition[y1].Add(new Vector3[carController.wheels.Length]);
				}
			}
		}

		for(int t=0;t<carController.wheels.Length;t++){
			lastSkid[t]=-1;
			lastSmoke[t]=Vector3.zero;
			lastGrass[t]=Vector3.zero;
			lastPowder[t]=Vector3.zero;
			lastEmitTime[t]=0;
			lastEmitTimeOthers[t]=0;
			lastEmitTimeSmoke[t]=0;
		}

		// Besides returning material indices, getBrakeLights fills brakeLightRenderers and
		// brakeLightsFlare, which brakeLight reads every frame.
		brakeLightsIndex = getBrakeLights();

		cont = 0;

		// Tire smoke and skidmark offsets are set up only when the skidmarks object has a track
		// material with at least one emitter. Otherwise skidMarkOffset stays all zero.
		if(skid != null && skid.trackPhysicMaterial != null && skid.trackPhysicMaterial.newParticlesEmitters != null && skid.trackPhysicMaterial.newParticlesEmitters.Count > 0){
			if(skid.trackPhysicMaterial.newParticlesEmitters[0].shurikenTire != null){
				tireSmoke = new ParticleSystem[carController.wheels.Length];
			}
			// When there is no shurikenTire prefab, tireSmoke keeps the array assigned in the
			// inspector, and its length alone decides useTireSmoke.
			if(tireSmoke.Length > 0){
				useTireSmoke = true;
			}else{
				useTireSmoke = false;
			}
			
			foreach(IRDSWheel item in carController.GetIRDSWheels()){
				// Left wheels get a negative offset and right wheels a positive one. Front wheels
				// use the front value, rear wheels the rear value, both scaled by the car's x
				// scale. For example, a front offset of 0.1 at scale 1 gives -0.1 for front-left
				// and +0.1 for front-right, later added along the wheel's right axis.
				skidMarkOffset[cont] = (!item.isLeft && item.isFront)? frontTiresSkidmarkOffset * transform.lossyScale.x: (item.isLeft && item.isFront)?frontTiresSkidmarkOffset * -1f * transform.lossyScale.x : (item.isLeft && !item.isFront)? rearTiresSkidmarkOffset * -1f * transform.lossyScale.x: rearTiresSkidmarkOffset * transform.lossyScale.x;


				if(skid.trackPhysicMaterial.newParticlesEmitters[0].shurikenTire != null){
					tireSmoke[cont] = Instantiate(skid.trackPhysicMaterial.newParticlesEmitters[0].shurikenTire);
					tireSmoke[cont].transform.parent = item.model.transform.parent;
					
					// Smoke is placed half a tire width toward the inner side of the wheel's
					// parent and faces sideways. With a width of 0.275 it sits at ±0.1375.
					float width = item.isFront? frontTiresSkidmarksWidth * transform.lossyScale.x: rearTiresSkidmarksWidth * transform.lossyScale.x;
					
					if(item.isLeft){
						tireSmoke[cont].transform.localEulerAngles = new Vector3(0f, -90f, 0f);
						tireSmoke[cont].transform.localPosition = new Vector3(width/2f, 0f, 0f);
					}else{
						tireSmoke[cont].transform.localEulerAngles = new Vector3(0f, 90f, 0f);
						tireSmoke[cont].transform.localPosition = new Vector3(-(width/2f), 0f, 0f);
					}
					
					// Scales the emitter by the tire radius in x and y and by the tread width in
					// z.
					tireSmoke[cont].transform.localScale = new Vector3(item.radius, item.radius, width);
				}
				
				cont++;
			}
		}

		// The per-wheel arrays are sized from carController.wheels but indexed through this array,
		// so both must have the same length and order.
		wheels = carController.GetIRDSWheels();
	}
	
	/// <summary>
	/// Does nothing while the time scale is zero, so every effect freezes in place during a pause.
	/// </summary>
	void Update () {
		if(Time.timeScale != 0){
			steeringIRDSWheelRotation();
			
			
			
			brakeLight(carController.GetBrakeInput());
			if(useSimplePhysics){
				tireModelVisualsSimplePhysics();
			}else{
				tireModelVisuals();
			}
			BackFireVisual();			
		}
	}
	
	/// <summary>
	/// In the default mode the steering wheel eases toward inputSteer. When carPilot is set, it
	/// follows the first wheel's actual steering instead.
	/// </summary>
	void steeringIRDSWheelRotation(){
		if(steeringIRDSWheel != null){
			if(carController.carPilot == false){
				if(carController.inputSteer > lastSteering){
					// Each frame the step is 0.999 of the remaining difference, capped at 0.03.
					// Going from 0 to full lock therefore takes about 33 frames before the
					// remaining gap drops below 0.03.
					lastSteering += Mathf.Clamp(Mathf.Abs(lastSteering - carController.inputSteer) * 1.0f * 0.999f, 0, 0.03f);
				}else if(carController.inputSteer < lastSteering){
					lastSteering -= Mathf.Clamp(Mathf.Abs(lastSteering - carController.inputSteer) * 1.0f * 0.999f, 0, 0.03f);
				}else if(carController.inputSteer == 0){
					lastSteering = 0;
				}
				lastSteering = Mathf.Clamp(lastSteering, -1, 1);

				steeringIRDSWheel.transform.localEulerAngles = new Vector3(steeringIRDSWheel.transform.localEulerAngles.x, steeringIRDSWheel.transform.localEulerAngles.y, -(lastSteering*steeringIRDSWheelMaxAngle));
				
				return;
			}else{
				// Lerps from the previous angle toward the first wheel's angle with factor
				// fixedDeltaTime*40, which is 0.8 at a 0.02 fixed step. The wheel's value is then
				// stored for the next frame.
				steeringIRDSWheel.transform.localEulerAngles = new Vector3(steeringIRDSWheel.transform.localEulerAngles.x, steeringIRDSWheel.transform.localEulerAngles.y, Mathf.Lerp(-lastSteering*steeringIRDSWheelMaxAngle, -(carController.GetIRDSWheels()[0].steering*steeringIRDSWheelMaxAngle), Time.fixedDeltaTime*40));
				lastSteering = carController.GetIRDSWheels()[0].steering;
			}
		}
	}
	
	/// <summary>
	/// A positive brakeInput raises the intensity and exactly zero lowers it, while a negative
	/// input leaves it unchanged. At a rate of 0.2, going from 0 to the cap of 5 takes 25 frames,
	/// and fading back out takes another 25.
	/// </summary>
	public void brakeLight(float brakeInput){

		int cont = 0;
		if(brakeInput > 0){
			brakeIntensity+=brakeIntensityRate;
		}else if(brakeInput == 0){
			brakeIntensity-=brakeIntensityRate;
		}
		brakeIntensity = Mathf.Clamp(brakeIntensity, 0f, 5f);
		
		// While the intensity is above zero, the fading value is written every frame and flares
		// are enabled. Only at exactly zero are the renderers, materials and flares put into their
		// off state.
		if(brakeIntensity > 0){

			if(brakeLightsTransform.Length != 0){
				for(int i=0;i<brakeLightsTransform.Length;i++){
					// In on/off mode the whole renderer is toggled instead of driving a shader
					// value. brakeLightRenderers[i] is parallel to brakeLightsTransform[i].
					if(onOffBrakeLightsRenderers){
						if(brakeLightRenderers[i]){
							brakeLightRenderers[i].enabled = true;
						}
					}else{
						if(brakeLightRenderers[i] && brakeLightRenderers[i].materials.Length != 0 && brakeLightRenderers[i].materials[brakeLightsIndex[cont]]){
							if(shaderParameterType == ShaderParameterType.Float){
								brakeLightRenderers[i].materials[brakeLightsIndex[cont]].SetFloat(propertyName, brakeIntensity);
							}else{
								// Color.Lerp clamps its factor to 0..1, so the color reaches
								// brakeOnColor once intensity hits 1. The float mode writes the
								// raw 0..5 value.
								brakeLightRenderers[i].materials[brakeLightsIndex[cont]].SetColor(propertyName, Color.Lerp(brakeOffColor, brakeOnColor, brakeIntensity));
							}
						}
					}

					cont++;
				}

				// brakeLightsFlare is read only after checking that there are brake lights,
				// because getBrakeLights returns before creating it when the list is empty.
				if(brakeLightsFlare.Length != 0){
					for(int i=0;i<brakeLightsFlare.Length;i++){
						if(brakeLightsFlare[i].enabled == false){
							brakeLightsFlare[i].enabled = true;
						}
					}
				}
			}
		}else if(brakeIntensity == 0){

			cont = 0;
			if(brakeLightsTransform.Length != 0){
				for(int i=0;i<brakeLightsTransform.Length;i++){
					if(onOffBrakeLightsRenderers){
						if(brakeLightRenderers[i]){
							brakeLightRenderers[i].enabled = false;
						}
					}else{
						if(brakeLightRenderers[i] && brakeLightRenderers[i].materials.Length != 0 && brakeLightRenderers[i].materials[brakeLightsIndex[cont]]){
							if(shaderParameterType == ShaderParameterType.Float){
								brakeLightRenderers[i].materials[brakeLightsIndex[cont]].SetFloat(propertyName, brakeIntensity);
							}else{
								brakeLightRenderers[i].materials[brakeLightsIndex[cont]].SetColor(propertyName, Color.Lerp(brakeOffColor, brakeOnColor, brakeIntensity));
							}
						}
					}
					
					cont++;
				}


				if(brakeLightsFlare.Length != 0){
					for(int i=0;i<brakeLightsFlare.Length;i++){
						if(brakeLightsFlare[i].enabled == true){
							brakeLightsFlare[i].enabled = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// For each wheel, this first emits ground effects from the contact hit, then positions the
	/// tire model, tire smoke and calliper for the active suspension type.
	/// </summary>
	void tireModelVisuals(){
		// Reset every frame and set again by any wheel that is on grass or gravel.
		carController.grassSound = false;
		carController.gravelSound = false;
		for(int i=0;i<wheels.Length;i++){
			bool smokeOn = false;
			if(skid && wheels[i].compression != 0){
				float currentEmit;
				// While a skid chain is active, the interval is the time since the last mark.
				// Otherwise it is a single frame.
				if(lastSkid[i]!=-1){
					currentEmit=Time.time-lastEmitTime[i];
				}else{
					currentEmit=Time.deltaTime;
				}
				// Projects the mark ahead along the wheel's velocity by that interval. At 20 m/s
				// forward with a 0.02 s interval and multiplier 1, the mark is placed 0.4 m ahead
				// of the contact point.
				Vector3 lastpos=wheels[i].wheelVelo*currentEmit*skidmarkOffsetMultiplier;
				
				
				Vector3 point=Vector3.zero;
				Vector3 normal=Vector3.zero;
				Collider hit;
				// Wheels using the old suspension read a WheelHit, while the others read their own
				// raycast hit.
				if(wheels[i].oldSuspension){
					WheelHit wheelHit = wheels[i].GetHit();
					hit = wheelHit.collider;
					point=wheels[i].GetHit().point;
					normal=wheels[i].GetHit().normal;
				}else{
					hit = wheels[i].GetRayHit().collider;
					point=wheels[i].GetRayHit().point;
					normal=wheels[i].GetRayHit().normal;
				}
				
				if(hit){
					
					float width = wheels[i].isFront? frontTiresSkidmarksWidth * transform.lossyScale.x: rearTiresSkidmarksWidth * transform.lossyScale.x;
					
					// A surface counts as track when it has no physic material and the default
					// settings allow track particles, or when its dynamic friction is 1 or more.
					if(((hit.sharedMaterial == null && skid.defaulNoPhysicMaterial.useTrackParticles) || (hit.sharedMaterial != null && hit.sharedMaterial.dynamicFriction >= 1.0f))){
						// The first high-friction material seen fills the empty track slot. The
						// method then returns, skipping the remaining wheels and all model updates
						// for that frame.
						if(skid.trackPhysicMaterial.physicsMaterials == null && hit.sharedMaterial != null && hit.sharedMaterial.dynamicFriction >= 1.0f){
							skid.trackPhysicMaterial.physicsMaterials = hit.sharedMaterial;
							return;
						}
						
						// The skid level is |slipVelo|*0.07 minus skidEffectsThreshold. With the
						// default 0.5, slipVelo must exceed about 7.14 before anything is drawn,
						// and slipVelo 10 gives 0.2.
						float slipAmount=Mathf.Abs(wheels[i].slipRatio/wheels[i].maxSlip);
						float skidVolume= Mathf.Abs(wheels[i].slipVelo)*0.07f-skidEffectsThreshold;
						
						if(skidVolume>0){
							
							// Marks are added at most once per fixed step, so the segment spacing
							// does not depend on the frame rate.
							if(currentEmit>=Time.fixedDeltaTime){
								// Narrows the mark when sliding sideways. The alignment between
								// velocity and the wheel's forward axis is clamped to 0.35..1, so
								// a pure side slide draws at 35% of the width.
								float min = Mathf.Clamp(Mathf.Abs(Vector3.Dot(wheels[i].wheelVelo.normalized, wheels[i].GetIRDSWheelTransform().forward)), 0.35f, 1f);
								lastSkid[i] = skid.AddSkidMark(point+lastpos+wheels[i].transform.right*skidMarkOffset[i], normal, skidVolume - skidMarkThreshold, lastSkid[i],width * min);
								lastEmitTime[i]=Time.time;
							}
							// Heavy slip, above 80% of maxSlip, adds smoke at a random point
							// across the bottom of the tire. It also starts the tire smoke if the
							// wheel is driven and the car speed is at most 12.
							if(slipAmount>0.8f){
								smokeOn = true;
								Vector3 worldPos = wheels[i].model.transform.position - wheels[i].model.transform.up*wheels[i].radius + wheels[i].model.transform.right * UnityEngine.Random.Range(-width/2, width/2);
								
								if(useTireSmoke && tireSmoke[i].isStopped){
									if(wheels[i].driveTorque > 0){
										if(carController.GetCarSpeed() <= 12){
											tireSmoke[i].Play();
										}
									}
								}

								lastSmoke[i]=skid.addSmoke(worldPos, normal, skidVolume-skidSmokeThreshold, wheels[i].wheelVelo, wheels[i].slipVelo,lastSmoke[i],lastEmitTimeSmoke[i], wheels[i].radius, true);
							}
							
							// Ground-level smoke is emitted every frame while skidding. Both
							// addSmoke calls are chained through lastSmoke[i].
							Vector3 worldPos2 = point + wheels[i].model.transform.right * UnityEngine.Random.Range(-width/2, width/2);
							lastSmoke[i]=skid.addSmoke(worldPos2, normal, skidVolume-skidSmokeThreshold, wheels[i].wheelVelo, wheels[i].slipVelo,lastSmoke[i],lastEmitTimeSmoke[i], wheels[i].radius, false);
							
							lastEmitTimeSmoke[i]=Time.time;
							
						}else{
							lastSkid[i]=-1;
						}
					}
					else{
						lastSkid[i]=-1;
						// On non-track surfaces, the emission depends on how fast the wheel spins
						// rather than on slip.
						float surfaceSpeed=Mathf.Abs(wheels[i].angularVelocity);
						if(surfaceSpeed>0.1f){
							float amount;
							// Below a spin of 10 the amount is 1% of the spin, so 5 gives 0.05. At
							// 10 or more it is the larger of that and slip*0.07, clamped to 1, so
							// 50 gives at least 0.5.
							if(surfaceSpeed<10){
								amount=surfaceSpeed*0.01f;
							}else{
								amount=Mathf.Clamp01(Mathf.Max(surfaceSpeed*0.01f,Mathf.Abs(wheels[i].slipVelo)*0.07f));
							}
								Vector3 worldPos = wheels[i].model.transform.position - wheels[i].model.transform.up*wheels[i].radius + wheels[i].model.transform.right * UnityEngine.Random.Range(-width/2, width/2);
								// The wheel's materialIndex selects the effect. -2 gives grass, -3
								// powder, -4 both, -5 handles untagged or not yet recognised
								// materials, -1 emits nothing, and any other value indexes
								// skid.physicsMaterials.
								switch (wheels[i].materialIndex) {
								case -2:
									carController.grassSound = true;
									lastGrass[i]=skid.addGrass(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i].GetIRDSWheelTransform(),lastGrass[i],lastEmitTimeOthers[i]);
									break;
								case -3:
									carController.gravelSound = true;
									lastPowder[i]=skid.addPowder(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i].GetIRDSWheelTransform(),lastPowder[i],lastEmitTimeOthers[i]);
									break;
								case -4:
									carController.grassSound = true;
									carController.gravelSound = true;
									lastGrass[i]=skid.addGrass(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i].GetIRDSWheelTransform(),lastGrass[i],lastEmitTimeOthers[i]);
									lastPowder[i]=skid.addPowder(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i].GetIRDSWheelTransform(),lastPowder[i],lastEmitTimeOthers[i]);
									break;
								// Without a physic material, the default settings decide between
								// grass and sand. A named material is stored into the first empty
								// grass+sand, grass-only or sand-only slot whose name test it
								// passes, and nothing is emitted that frame.
								case -5:
									if(hit.sharedMaterial == null){
										if(skid.defaulNoPhysicMaterial.useGrassParticles){
											carController.grassSound = true;
											lastGrass[i]=skid.addGrass(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i].GetIRDSWheelTransform(),lastGrass[i],lastEmitTimeOthers[i]);	
										}
										if(skid.defaulNoPhysicMaterial.useSandParticles){
											carController.gravelSound = true;
											lastPowder[i]=skid.addPowder(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i].GetIRDSWheelTransform(),lastPowder[i],lastEmitTimeOthers[i]);	
										}
									}else if(skid.grassSandPhysicMaterial.physicsMaterials == null && hit.sharedMaterial.name.ToLower().Contains("grass") && hit.sharedMaterial.name.ToLower().Contains("sand")){
										skid.grassSandPhysicMaterial.physicsMaterials = hit.sharedMaterial;
									}else{
										if(skid.grassPhysicMaterial.physicsMaterials == null && hit.sharedMaterial.name.ToLower().Contains("grass") && !hit.sharedMaterial.name.ToLower().Contains("sand")){
											skid.grassPhysicMaterial.physicsMaterials = hit.sharedMaterial;
										}
										if(skid.sandPhysicMaterial.physicsMaterials == null && hit.sharedMaterial.name.ToLower().Contains("sand") && !hit.sharedMaterial.name.ToLower().Contains("grass")){
											skid.sandPhysicMaterial.physicsMaterials = hit.sharedMaterial;
										}
									}
									break;
								case -1:
									break;
								default:
									// Every emitter of the matched material that has a shuriken
									// system gets its own chained last position per wheel. The
									// index must stay within the material count that existed when
									// Start ran.
									for(int y = 0; y < skid.physicsMaterials[wheels[i].materialIndex].newParticlesEmitters.Count; y++){
										if(skid.physicsMaterials[wheels[i].materialIndex].newParticlesEmitters[y].shuriken != null){
											lastPosition[wheels[i].materialIndex][y][i]=skid.addParticle(worldPos,normal,amount,wheels[i].wheelVelo, wheels[i],lastPosition[wheels[i].materialIndex][y][i],lastEmitTimeOthers[i],wheels[i].materialIndex,y);
										}
									}
									break;
								}
							lastEmitTimeOthers[i]=Time.time;
							lastSkid[i]=-1;
						}else{
							// A wheel that is almost still breaks every chain, so the next
							// emission starts fresh.
							lastEmitTimeOthers[i]=-1;
							lastSkid[i]=-1;
						}
					}
				}
			}else{
				lastSkid[i]=-1;
			}
			// Stays zero when there is no model or the suspension type is not handled, and the
			// calliper then sits at its local origin.
			Vector3 modelPosition = Vector3.zero;
			// Mirrors camber so that the same value tilts left and right wheels symmetrically.
			float camberAngle = wheels[i].isLeft? wheels[i].CamberAngle: -wheels[i].CamberAngle;
			
			if(wheels[i].model != null){

				if(useTireSmoke){
					// Keeps the smoke at the model's current height and turns it 4 degrees per
					// frame around z, in a direction set by the spin sign and mirrored for left
					// wheels.
					Vector3 smokePos = tireSmoke[i].transform.localPosition;
					tireSmoke[i].transform.localPosition = new Vector3(smokePos.x, wheels[i].model.transform.localPosition.y, smokePos.z);
					Vector3 smokeRot = tireSmoke[i].transform.localEulerAngles;
					tireSmoke[i].transform.localEulerAngles = new Vector3(0f, smokeRot.y, smokeRot.z + 4f * (wheels[i].isLeft? -1: 1) * Mathf.Sign(wheels[i].angularVelocity));

					// Stops the smoke once heavy slip ends this frame or the car goes faster than
					// 12.
					if(!smokeOn || carController.GetCarSpeed() > 12){
						if(tireSmoke[i].isPlaying){
							tireSmoke[i].Stop();
						}
					}
				}
				
				// Converts the wheel's rotation from radians to degrees (180/π) and applies the
				// current steer angle as yaw.
				wheels[i].model.transform.localEulerAngles = new Vector3(57.29578f*wheels[i].rotation, wheels[i].maxSteeringAngle * wheels[i].steering, 0f);
				switch(wheels[i].suspensionType){
				case(IRDSWheel.SuspensionType.Old):
					// Eases the model toward (compression-1)*travel, so full compression puts it
					// at 0 and zero compression at -travel. The factor deltaTime*35 smooths the
					// motion.
					modelPosition = wheels[i].model.transform.localPosition = Vector3.up * Mathf.Lerp(wheels[i].model.transform.localPosition.y, (wheels[i].compression - 1f) * wheels[i].suspensionTravel, Time.deltaTime * 35f);
					wheels[i].GetCamberTransform().localEulerAngles = new Vector3(wheels[i].tireAngles.x, wheels[i].tireAngles.y, wheels[i].tireAngles.z + camberAngle);
					break;
				case(IRDSWheel.SuspensionType.Basic):
					Vector3 basicWheelPos = wheels[i].basicSuspension.GetWheelPosition(wheels[i].compression, wheels[i].suspensionTravel);
					// The linkage position is converted into an offset from the wheel's rest
					// position, lowered by the suspension travel.
					modelPosition = wheels[i].model.transform.localPosition = new Vector3(0f, basicWheelPos.y - wheels[i].wheelLocalPosition.y - wheels[i].suspensionTravel, 0f);
					wheels[i].GetIRDSWheelTransform().localEulerAngles = new Vector3(wheels[i].tireAngles.x, wheels[i].tireAngles.y, wheels[i].tireAngles.z + camberAngle);
					break;
				case(IRDSWheel.SuspensionType.MacPherson):
					wheels[i].GetIRDSWheelTransform().localEulerAngles = new Vector3(0f, 0f, camberAngle);
					Vector3 macPhersonWheelPos = wheels[i].macPhersonSuspension.GetWheelPosition(wheels[i].compression, wheels[i].suspensionTravel, wheels[i].wheelLocalPosition, wheels[i].isLeft);
					modelPosition = wheels[i].model.transform.localPosition = new Vector3(macPhersonWheelPos.x - wheels[i].wheelLocalPosition.x, macPhersonWheelPos.y, macPhersonWheelPos.z - wheels[i].wheelLocalPosition.z);
					// The Euler assignment above resets the rotation every frame, so multiplying
					// by the mount rotation here does not build up over frames.
					wheels[i].GetIRDSWheelTransform().localRotation *= wheels[i].macPhersonSuspension.mountrot;
					break;
				case(IRDSWheel.SuspensionType.Double_Whishbone):
					wheels[i].GetIRDSWheelTransform().localEulerAngles = new Vector3(0f, 0f, camberAngle);
					Vector3 wishBoneWheelPos = wheels[i].wishBoneSuspension.GetWheelPosition(wheels[i].compression, wheels[i].wheelLocalPosition, wheels[i].suspensionTravel, wheels[i].isLeft);
					modelPosition = wheels[i].model.transform.localPosition = new Vector3(wishBoneWheelPos.x -wheels[i].wheelLocalPosition.x, wishBoneWheelPos.y, wishBoneWheelPos.z - wheels[i].wheelLocalPosition.z);
					wheels[i].GetIRDSWheelTransform().localRotation *= wheels[i].wishBoneSuspension.mountrot;
					break;
				}
			}
			
			if(wheels[i].modelCalliper != null){
				
				// The calliper shares the model's position and steer angle but keeps its own x
				// rotation, so it does not spin with the tire.
				wheels[i].modelCalliper.transform.localPosition = modelPosition;
				float stAn = wheels[i].maxSteeringAngle * wheels[i].steering;
				wheels[i].modelCalliper.transform.localEulerAngles = new Vector3(wheels[i].modelCalliper.transform.localEulerAngles.x, stAn, camberAngle);
			}
		}
	}

	/// <summary>
	/// Variant for IRDSSimplePhysics. Ground contact, contact material, slip, steering and rotation
	/// all come from that one component and are applied to every wheel.
	/// </summary>
	void tireModelVisualsSimplePhysics(){
		carController.grassSound = false;
		carController.gravelSound = false;
		for(int i=0;i<wheels.Length;i++){
			
			// Unlike the full model, the interval here is always measured from the last mark and
			// ignores the -1 chain marker.
			if(skid && simplePhysics.onGround){
				float currentEmit=Time.time-lastEmitTime[i];
				Vector3 lastpos=wheels[i].wheelVelo*currentEmit*skidmarkOffsetMultiplier;
				
				
				Vector3 point=Vector3.zero;
				Vector3 normal=Vector3.zero;

				PhysicMaterial contactMaterial = simplePhysics.contactMaterial;

				Transform wheelTC = wheels[i].GetIRDSWheelTransform();
				// The contact point is taken one radius below the wheel transform, with the car's
				// up axis as the normal.
				point = wheelTC.position - wheelTC.up * wheels[i].radius;
				normal = transform.up;

				if(contactMaterial != null){
					
					float width = wheels[i].isFront? frontTiresSkidmarksWidth * transform.lossyScale.x: rearTiresSkidmarksWidth * transform.lossyScale.x;
					
					if(((contactMaterial == null && skid.defaulNoPhysicMaterial.useTrackParticles) || (contactMaterial != null && contactMaterial.dynamicFriction >= 1.0f))){
						// Learns the track material as in tireModelVisuals, also returning before
						// any model is updated this frame.
						if(skid.trackPhysicMaterial.physicsMaterials == null && contactMaterial.dynamicFriction >= 1.0f){
							skid.trackPhysicMaterial.physicsMaterials = contactMaterial;
							return;
						}
						
						// Slip is the average of the longitudinal and lateral slip, clamped to
						// 0..20. For 1.0 and 0.6 that gives 0.8, and a threshold of 0.5 leaves a
						// skid level of 0.3.
						float slipAmount = Mathf.Clamp((simplePhysics.longSlip + simplePhysics.lateralSlip)/2, 0f, 20f);
						float skidVolume = slipAmount - skidEffectsThreshold;
						
						if(skidVolume>0){
							
							// This path uses a strict comparison, so an interval exactly equal to
							// the fixed step adds no mark.
							if(currentEmit>Time.fixedDeltaTime){
								float min = Mathf.Clamp(Mathf.Abs(Vector3.Dot(wheels[i].wheelVelo.normalized, wheelTC.forward)), 0.35f, 1f);
								lastSkid[i] = skid.AddSkidMark(point+lastpos+wheels[i].transform.right * skidMarkOffset[i], normal, skidVolume - skidMarkThreshold, lastSkid[i], width * min);
								lastEmitTime[i]=Time.time;
							}
							if(slipAmount > 0){
								Vector3 worldPos = wheels[i].model.transform.position - wheels[i].model.transform.up*wheels[i].radius + wheels[i].model.transform.right * UnityEngine.Random.Range(-width/2, width/2);
								
								if(useTireSmoke && tireSmoke[i].isStopped){
									if(wheels[i].driveTorque > 0){
										if(carController.GetCarSpeed() <= 12){
											tireSmoke[i].Play();
										}
									}
								}
								
								lastSmoke[i]=skid.addSmoke(worldPos, normal, skidVolume-skidSmokeThreshold, simplePhysics.body.velocity, slipAmount,lastSmoke[i],lastEmitTimeSmoke[i], wheels[i].radius, true);
							}
							
							Vector3 worldPos2 = point + wheels[i].model.transform.right * UnityEngine.Random.Range(-width/2, width/2);
							lastSmoke[i]=skid.addSmoke(worldPos2, normal, skidVolume-skidSmokeThreshold, simplePhysics.body.velocity, slipAmount, lastSmoke[i], lastEmitTimeSmoke[i], wheels[i].radius, false);
							
							lastEmitTimeSmoke[i]=Time.time;
						}else{
							lastSkid[i]=-1;
						}
					}
					else{
						float surfaceSpeed= Mathf.Abs(wheels[i].angularVelocity);
						if(surfaceSpeed > 0.1f){
							// The amount is the distance of the averaged slip from 0.7. An average
							// of 0.2 gives 0.5.
							float amount = Mathf.Abs(Mathf.Clamp((simplePhysics.longSlip + simplePhysics.lateralSlip)/2, 0f, 20f)-0.7f);
							// Surface particles reuse the skidmark side offset and are scattered
							// randomly across the tread width.
							Vector3 worldPos = point + wheels[i].transform.right * skidMarkOffset[i] + wheels[i].model.transform.right * UnityEngine.Random.Range(-width/2, width/2);
							// Matches the contact against the grass, sand and grass+sand materials
							// that the skidmarks object has already learned.
							if(simplePhysics.contactMaterial == skid.grassPhysicMaterial.physicsMaterials){
								carController.grassSound = true;
								lastGrass[i]=skid.addGrass(worldPos,normal,amount, simplePhysics.body.velocity, wheelTC ,lastGrass[i],lastEmitTimeOthers[i]);		
							}else if(simplePhysics.contactMaterial == skid.sandPhysicMaterial.physicsMaterials){
								carController.gravelSound = true;
								lastPowder[i]=skid.addPowder(worldPos, normal, amount, simplePhysics.body.velocity, wheelTC, lastPowder[i], lastEmitTimeOthers[i]);
							}else if(simplePhysics.contactMaterial == skid.grassSandPhysicMaterial.physicsMaterials){
								carController.grassSound = true;
								lastGrass[i]=skid.addGrass(worldPos, normal, amount, simplePhysics.body.velocity, wheelTC, lastGrass[i], lastEmitTimeOthers[i]);
								carController.gravelSound = true;
								lastPowder[i]=skid.addPowder(worldPos, normal, amount, simplePhysics.body.velocity, wheelTC, lastPowder[i], lastEmitTimeOthers[i]);
							}else if(simplePhysics.contactMaterial == null){
								if(contactMaterial == null){
									if(skid.defaulNoPhysicMaterial.useGrassParticles){
										carController.grassSound = true;
										lastGrass[i]=skid.addGrass(worldPos, normal, amount, simplePhysics.body.velocity, wheelTC, lastGrass[i], lastEmitTimeOthers[i]);	
									}
									if(skid.defaulNoPhysicMaterial.useSandParticles){
										carController.gravelSound = true;
										lastPowder[i]=skid.addPowder(worldPos, normal, amount, simplePhysics.body.velocity, wheelTC, lastPowder[i], lastEmitTimeOthers[i]);	
									}
								}else if(skid.grassSandPhysicMaterial.physicsMaterials == null && contactMaterial.name.ToLower().Contains("grass") && contactMaterial.name.ToLower().Contains("sand")){
									skid.grassSandPhysicMaterial.physicsMaterials = contactMaterial;
								}else{
									if(skid.grassPhysicMaterial.physicsMaterials == null && contactMaterial.name.ToLower().Contains("grass") && !contactMaterial.name.ToLower().Contains("sand")){
										skid.grassPhysicMaterial.physicsMaterials = contactMaterial;
									}
									if(skid.sandPhysicMaterial.physicsMaterials == null && contactMaterial.name.ToLower().Contains("sand") && !contactMaterial.name.ToLower().Contains("grass")){
										skid.sandPhysicMaterial.physicsMaterials = contactMaterial;
									}
								}
							}
							lastEmitTimeOthers[i]=Time.time;
							lastSkid[i]=-1;
						}else{
							lastEmitTimeOthers[i]=-1;
							lastSkid[i]=-1;
						}
					}
				}
			}else{
				lastSkid[i]=-1;
			}
			
			// Every wheel uses the single steering and rotation value from simple physics.
			float stAng = wheels[i].maxSteeringAngle * simplePhysics.steering;
			if(wheels[i].model != null){
				wheels[i].model.transform.localEulerAngles = new Vector3(57.29578f* simplePhysics.rotation, stAng, 0f);
				if(wheels[i].modelCalliper != null){
					// The calliper eases to 0 on the ground and to -travel in the air, at a rate
					// of deltaTime*20.
					wheels[i].modelCalliper.transform.localPosition = Vector3.up * Mathf.Lerp(wheels[i].modelCalliper.transform.localPosition.y, (simplePhysics.onGround? 0: -1) * wheels[i].suspensionTravel, Time.deltaTime * 20f);
				}
			}
			
			if(wheels[i].modelCalliper != null){
				wheels[i].modelCalliper.transform.localEulerAngles = new Vector3(0f, stAng, 0f);
			}
		}
	}

	/// <summary>
	/// Collects brake-light renderers, gathers every LensFlare under each brake-light transform and
	/// finds each light's emissive material slot. Null transforms leave a null renderer entry and
	/// index 0.
	/// </summary>
	private int[] getBrakeLights(){
		int[] brakeLightsIndex;

		int contador = 0;
		int lightIndex = 0;
		int flareCount = 0;
		brakeLightsIndex = new int[brakeLightsTransform.Length];
		brakeLightRenderers = new Renderer[brakeLightsTransform.Length];

		// With no brake lights, the method returns before brakeLightsFlare is created.
		if(brakeLightsTransform.Length == 0){
			return brakeLightsIndex;
		}

		// Flares are first collected into a [light, flare] grid as wide as the largest per-light
		// count, then flattened in light order while skipping empty cells. Lights with 2 and 1
		// flares give a 2x2 grid and 3 flattened entries.
		LensFlare[,] brakeFlares;
		int maxFlares = 0;
		foreach(Transform brakeLigthT in brakeLightsTransform){
			if(brakeLigthT != null){
				maxFlares = Mathf.Max(maxFlares, brakeLigthT.GetComponentsInChildren<LensFlare>().Length);
			}
		}
		brakeFlares = new LensFlare[brakeLightsTransform.Length,maxFlares];

		foreach(Transform brakeLigthT in brakeLightsTransform){
			if(brakeLigthT != null){
				brakeLightRenderers[lightIndex] = brakeLigthT.GetComponent<Renderer>();
				LensFlare[] flareComponents = brakeLigthT.GetComponentsInChildren<LensFlare>();
				flareCount += flareComponents.Length;
				for(int i2 = 0; i2 < flareComponents.Length; i2++){
					brakeFlares[lightIndex, contador] = flareComponents[i2];
					contador++;
				}
			}
			contador = 0;
			lightIndex++;
		}

		this.brakeLightsFlare = new LensFlare[flareCount];

		int brakeFlaresIndex = 0;

		for(int y = 0; y < brakeLightsTransform.Length; y++){
			for(int z = 0; z < maxFlares; z++){
				if(brakeFlares[y,z] != null){
					this.brakeLightsFlare[brakeFlaresIndex] = brakeFlares[y,z];
					brakeFlaresIndex++;
				}
			}
		}

		contador = 0;
		lightIndex = 0;

		if(brakeLightsTransform.Length != 0){
			for(int i=0;i<brakeLightsTransform.Length;i++){
				if(brakeLightsTransform[i] != null){
					if(brakeLightsTransform[i].GetComponent<Renderer>()){
						for(int i2 = 0; i2 < brakeLightsTransform[i].GetComponent<Renderer>().materials.Length; i2++){
							if(brakeLightsTransform[i].GetComponent<Renderer>().materials[i2]){
								// When several materials use this shader, the last one wins.
								if(brakeLightsTransform[i].GetComponent<Renderer>().materials[i2].shader.name == "Car/LightsEmmissive"){
									brakeLightsIndex[contador] = i2;
								}
							}
						}
					}
				}

				contador++;
			}
		}

		return brakeLightsIndex;
	}
	
	/// <summary>
	/// Runs only when the controller reports a drivetrain. Backfire and separate nitro flames are
	/// handled in turn and share the same burst timer.
	/// </summary>
	void BackFireVisual(){
		if(backFireParticles.Count != 0 && carController.Drivetrain){
			// Backfire fires when rpm is above maxRPM/1.2 (about 83% of the maximum) while the
			// throttle is below 0.25, or when nitro is active and shares the backfire systems.
			if((activateBackFireEffect && drivetrain.rpm > drivetrain.maxRPM/1.2f && drivetrain.throttle < 0.25f) || 
			   (activateNitroEffect && drivetrain.nitroFuel > 0 && drivetrain.useNitro && useBackFireForNitro)){
				
				float distance=0;
				
				if(backFireParticles[0].Length != 0){	
					float maxPower = drivetrain.GetMaxPower();
					// Flame size scales with the current share of maximum power. Half power gives
					// 0.5*0.2*745.6999, about 74.6, and zero power is replaced by 0.2% of the
					// maximum, about 0.30.
					distance = (drivetrain.currentPower == 0? maxPower * 0.002f: drivetrain.currentPower) / maxPower * 0.2f * 745.6999f;
				}
				
				float lightIntensity = distance * lightMultiplier;
				
				// Each frame a new random delay between 0.001 and 1 second is drawn, which makes
				// the bursts irregular.
				if( Time.time-UnityEngine.Random.Range (0.001f,1.0f) > lastBackFireTime){
					
					for(int i=0; i<backFireParticles[0].Length; i++){
						ParticleSystem.MainModule tempMain = backFireParticles[0][i].main;
						tempMain.startSize = new ParticleSystem.MinMaxCurve(distance * particleMultiplier);					
						backFireParticles[0][i].Play();
					}
					if(useBackFireLight){
						for(int i=0; i<backFireLights.Length; i++){
							backFireLights[i].enabled = true;
							backFireLights[i].intensity = lightIntensity*2;				
						}					
					}
					
					// Only the backfire path plays the backfire sound, and the nitro bursts below
					// are silent.
					soundController.BackFire();
					lastBackFireTime=Time.time;
					
				}else{
					// Between bursts, each light flips between off and twice the intensity every
					// frame, producing a flicker.
					if(useBackFireLight){
						for(int i=0; i<backFireLights.Length; i++){
							if(backFireLights[i].intensity == 0){
								backFireLights[i].intensity = lightIntensity*2;
							}else{
								backFireLights[i].intensity=0;
							}
						}
					}
				}
			}else{
				for(int i=0; i<backFireParticles[0].Length; i++){
					backFireParticles[0][i].Stop();
				}
				if(useBackFireLight){
					for(int i=0; i<backFireLights.Length; i++){
						backFireLights[i].intensity=0;
						backFireLights[i].enabled = false;
					}	
				}
			}


			//NitroBackFire

			if(activateNitroEffect && drivetrain.nitroFuel > 0 && drivetrain.useNitro && useBackFireForNitro == false){
				
				float maxPower = drivetrain.GetMaxPower();
				float distance = (drivetrain.currentPower == 0? maxPower * 0.002f: drivetrain.currentPower) / maxPower * 0.2f * 745.6999f;
				
				float lightIntensity = distance * nitroLightMultiplier;
				
				if( Time.time-UnityEngine.Random.Range (0.001f,1.0f) > lastBackFireTime){
					
					for(int i=0; i<backFireParticles[1].Length; i++){
						ParticleSystem.MainModule tempMain = backFireParticles[1][i].main;
						tempMain.startSize = new ParticleSystem.MinMaxCurve(distance * nitroParticleMultiplier);					
						backFireParticles[1][i].Play();
					}
					if(useNitroLight){
						for(int i=0; i<nitroLights.Length; i++){
							nitroLights[i].enabled = true;
							nitroLights[i].intensity = lightIntensity*2;				
						}					
					}
					
					lastBackFireTime=Time.time;
					
				}else{
					if(useNitroLight){
						for(int i=0; i<nitroLights.Length; i++){
							if(nitroLights[i].intensity == 0){
								nitroLights[i].intensity = lightIntensity*2;
							}else{
								nitroLights[i].intensity=0;
							}
						}
					}
				}
			}else if(useBackFireForNitro == false){
				for(int i=0; i<backFireParticles[1].Length; i++){
					backFireParticles[1][i].Stop();
				}
				if(useNitroLight){
					for(int i=0; i<nitroLights.Length; i++){
						nitroLights[i].intensity = 0;
						nitroLights[i].enabled = false;
					}	
				}
			}
		}
	}
}
