using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds one child AudioSource per assigned clip, and each frame sets pitch and volume from the
/// car and drivetrain state. Public flags raised by other scripts trigger the extra clips.
/// </summary>
[RequireComponent (typeof(IRDSCarControllInput))]
public class IRDSSoundController : MonoBehaviour {
    public AudioClip engine;                        //engine revving loop
    public AudioClip skid;                          //skid sfx loop
    public AudioClip turbo;                         //turbo loop
    public AudioClip blowOffValve;                  //blowoff valve sfx
    public AudioClip gears;                         //gear change sfx
    public AudioClip gravel;                        //drive on gravel sfx
    public AudioClip crashLowSpeedSound;            //crash on low speed sfx
    public AudioClip crashHighSpeedSound;           //crash on high speed sfx
    public AudioClip backFire;                      //backfire sfx (works best with anti-lag turned on)

    AudioSource carAudio;                           //crash audio source
    AudioSource engineSource;                       //engine audio source
    AudioSource skidSource;                         //car skidding audio source
    AudioSource turboSource;                        //turbo audio source
    AudioSource blowOffValveSource;                 //blowoff valve audio source
    AudioSource gearsSource;                        //gears audio source
    AudioSource gravelSource;                       //gravel audio source
    AudioSource backFireSource;                     //engine backfire audio source

    float lastCrashTime;                            //last crash time
    float backFireTime;                             //backfire event time
    float lastBackFireTime;                         //last backfire event time
    /// <summary>
    /// Latch so one throttle lift gives only one blowoff.
    /// </summary>
    bool blowedOff;                                 //did blowoff valve?

    public AudioClip startEngine;                   //start engine audio clip
    public AudioSource startEngineSource;           //start engine audio source
    public bool startedEngine;                      //start engine playing
    public float crashLowVolume = 1f;               //volume correction of low speed crash sound
    public float crashHighVolume = 1f;              //volume correction of high speed crash sound
    float crashTime = 0.2f;                         //crash event duration

    public AudioClip tireBump;                      //tire bump audio clip
    public AudioSource[] tireBumpSource;            //tire bump audio source
    float[] lastTireBumpTime;                       //last tire bump time (array)
    public float timeBetweenBumps = 0.1f;           //minimum time between events
    IRDSCarControllInput car;                       //IRDSCarController script in car
    IRDSDrivetrain drivetrain;                      //car drivetrain

    public float engineVolumeMultiplier = 1f;       //engine sound volume multiplier
    public float startEngineVolume = 1f;            //start engine sound volume multiplier
    public float skidVolumeMultiplier = 1f;         //skid sound volume multiplier
    public float turboVolumeMultiplier = 1f;        //turbo sound volume multiplier
    public float blowOffValveVolumeMultiplier = 1f; //blowoff sound volume multiplier
    public float gearsVolumeMultiplier = 1f;        //gears sound volume multiplier
    public float gravelVolumeMultiplier = 1f;       //gravel sound volume multiplier
    public float backFireVolumeMultiplier = 1f;     //backfire sound volume multiplier
    public float tireBumpVolumeMultiplier = 1f;     //tire bump sound volume multiplider
    public float tireBumpSensitivity = 10f;         //tire bump sensisitivity

    public bool backfire;                           //is player's car backfiring?
    public bool startingEngine;                     //is car in process of engine start?
    public bool avoiding;                           //is player's car avoiding?
    public bool avoidingLeft;                       //is player's car avoiding left?
    public bool avoidingRight;                      //is player's car avoiding right?
    public bool overtaking;                         //is player's car overtaking?
    public bool overtakingLeft;                     //is player's car overtaking left?
    public bool overtakingRight;                    //is player's car overtaking right?
    public bool shifting;                           //is player's car shifting?
    public bool braking;                            //is player's car braking?
    public bool scratching;                         //is player's car scratching?
    public bool turboBlowingOff;                    //is player's car blowing off the turbo?
    public bool collision;                          //is player's car colliding?
    public bool raceEnded;                          //has the race ended?
    public bool currentCar;                         //is this the player's car?
    public int racePosition;                        //player's final race rank

    public AudioClip wind;                          // wind sound
    public AudioSource windSource;                  // wind source
    public float windPitchRatio = 1f;               // wind pitch ratio
    public float windVolume = 1f;                   // wind volume

    public AudioClip breakSound;                    // breaking sound
    public AudioSource breakSoundSource;            // breaking source 
    public float breakSoundVolume = 1f;             // breaking volume

    public AudioClip grass;                         // grass sound
    public AudioSource grassSource;                 // grass source
    public float grassVolume = 1f;                  // grass volume
    public float grassMinPitch = 0.5f;              // minimum grass pitch
    public float grassMaxPitch = 1f;                // maximum grass pitch
    public float grassMinVol = 0.5f;                // minimum grass volume
    public float grassMaxVol = 1f;                  // maximum grass volume

    public float gravelMinPitch = 0.5f;             // minimum gravel pitch
    public float gravelMaxPitch = 1f;               // maximum gravel pitch
    public float gravelMinVol = 0.5f;               // minimum gravel volume
    public float gravelMaxVol = 1f;                 // maximum gravel volume

    public float skidMinPitch = 0.8f;               // minimum skid pitch
    public float skidMaxPitch = 1.1f;               // maximum skid pitch

    public float engineMinPitch = 0.5f;             // minimum engine pitch
    public float engineMaxPitch = 1.3f;             // maximum engine pitch

    public float turboMinPitch = 0.5f;              // minimum turbo pitch
    public float turboMaxPitch = 0.5f;              // maximum turbo pitch
    public float turboMinVol = 0.3f;                // minimum turbo volume
    public float turboMaxVol = 0.6f;                // maximum turbo volume

    public AudioClip scratch;                       // scratch sound
    public AudioSource scratchSource;               // scratch source
    public float scratchVolume;
    public float scratchVolumeMultiplier = 1f;      // scretch volume multiplier
    public float scratchMinPitch = 0.8f;            // minimum scretch pitch
    public float scratchMaxPitch = 1.1f;            // maximum scretch pitch

    public float speedRatio;

    public AudioClip policeSiren;                   //police siren audio clip
    public AudioSource policeSirenSource;           //police siren audio source
    public float policeSirenVolume = 1f;            //volume correction

    public float masterVolume = 1f;                 //master volume of all audios

	public float backFireDopplerLevel = 1f;         //doppler effect of backFire
    public float gearsDopplerLevel = 1f;            //doppler effect of gears
    public float tireBumpsDopplerLevel = 1f;        //doppler effect of tiresBumps
    public float blowOffDopplerLevel = 1f;          //doppler effect of blowOff

    [SerializeField]
    public List<IRDSAudioClips> extraAudioClips;                //extra audio clips used for other effects

    public float skidEffectsThreshold = 0.3f;                   //How tolerant are the skid sounds. The higher the value, the less skid will accur for the sound
    public float skidEffectsSensitivity = 0.07f;                //How sensitive is the skid threshold. Low values = less sensitive, High values = more sensitive

    //[ └ Material Settings ]
    public List<int> audioWithMaterialsIndex;                   //index of extra audio clips with selected sensitive physic material
    public bool isSkid;                                         //is car skidding?
    float _tiresForce;                                          //tires force to the ground

    public enum IRDSAudioEvents
    {
        None,
        Overtake,
        OvertakeLeft,
        OvertakeRight,
        Braking,
        Avoiding,
        AvoidingLeft,
        AvoidingRight,
        Backfire,
        Scratch,
        TurboBlowoff,
        StartEngine,
        Physic_Material,
        Crash,
        Shifting,
        WinningRace,
        LossingRace,
        PlaceOnRace,
        Nitro,
        shiftingUp,
        shiftingDown
    }
    public enum IRDSAudioPitchOptions
    {
        None,
        RpmDependent,
        SpeedDependent,
        ThrottleDependent,
        Randomized,
        Tire_Grip_n_Force
    }
    public enum IRDSAudioVolumeOptions
    {
        None,
        RpmDependent,
        SpeedDependent,
        ThrottleDependent,
        Tire_Grip_n_Force
    }
    public enum IRDSButtonEvents
    {
        GetButtonUp,
        GetButton,
        GetButtonDown
    }

    /// <summary>
    /// One extra sound configured in the inspector. It says when the sound plays (events or a
    /// button) and how pitch and volume follow the car.
    /// </summary>
    [System.Serializable]
    public class IRDSAudioClips
    {
        public AudioClip audio;
        public AudioClip[] multipleAudioClips;
        public AudioSource source;

        public string audioName = "audioClip";
        public string onOffInput = "";

        public float volume = 1f;
        public float volumeMultiplier = 1f;
        public float pitch = 1f;
        public float minPitch = 1f;
        public float maxPitch = 1f;
        public float minVol = 1f;
        public float maxVol = 1f;
        public float volMinSpeed = 0f;
        public float volMaxSpeed = 100f;

        public float pitchMinSpeed = 0f;
        public float pitchMaxSpeed = 100f;
        public int priority = 128;
        public float dopplerLevel = 1f;
        public float maxDistance = 500f;
        public float minDistance = 1f;
        public float panLevel = 1f;

        public bool loop;
        public bool play;
        public bool playOnAwake;
        public bool randomClips;
        public bool bypassEffects;
        public float pan;
        public float spread;
        public AudioRolloffMode rolloffMode;
        public bool onOffManualCtrl;                        //use keyboard keys to control audio
        public bool isSwitch;                               //if audio is on off, or if audio turns off when key released
        public int numberOfPlaysPerEvent = 1;               //times the sound gonna be played
        public int numberOfTimesPlayed;                     //count the number of times a sound was played
        public int endRacePlaceNumber;                      //at the end of the race, which position should audioPlay on
        public float lastTimePlayed;                        //the last time sound played

        public bool isTimeInterval;                         //sound is played per time interval
        public bool isPerNumberOfPlays;                     //sound is played per number of plays
        public float timeInterval;                          //time interval if selected

        public List<IRDSAudioEvents> events;                    //list of events that makes audio event to be played

        public IRDSAudioPitchOptions pitchOpt;                  //select beteween type of pitch options
        public IRDSAudioVolumeOptions volOpt;                   //select beteween type of volume options

        public PhysicMaterial materialName;                     //physic material name for IRDSAudioEvents.Physic_Material event
        public bool isTouchingMaterial;                         //flag for checking if Physic_material event is active

        public float rate = 0.2f;                               //rate the one shot sound will play
        public bool playOneShot;                                //play sound one shot style
        public bool playIfImCurrentCar;                         //if this field is true, the sound will only play when its currentCar variable is true
        public float lastimeButtonPress;                        //last time button was pressed (in IRDS's update scope)
        public IRDSButtonEvents buttonEvents = IRDSButtonEvents.GetButton;

        public bool engineDependent;                            //let audio be engine RPM dependent using curve
        public bool useCurves;                                  //use animation curves to dynamically control pitch and volume

        public AnimationCurve rpmPitch, rpmVol, throttleVol, gripSpeedVol, gripSpeedPitch, tireForceVol, tireForcePitch;
    }

    /* ------------------- [ Public Methods and Getters ] ------------------- */
    /* Crash audio source getter*/
    public AudioSource GetCrashSource()
    {
        return carAudio;
    }
    /* Engine audio source getter*/
    public AudioSource GetEngineSource()
    {
        return engineSource;
    }
    /* Skid audio source getter*/
    public AudioSource GetSkidSource()
    {
        return skidSource;
    }
    /* Turbo audio source getter*/
    public AudioSource GetTurboSource()
    {
        return turboSource;
    }
    /* Blow Off audio source getter*/
    public AudioSource GetBlowOffValveSource()
    {
        return blowOffValveSource;
    }
    /* Gears audio source getter*/
    public AudioSource GetGearsSource()
    {
        return gearsSource;
    }
    /* Gravel audio source getter*/
    public AudioSource GetGravelSource()
    {
        return gravelSource;
    }
    /* Backfire audio source getter*/
    public AudioSource GetBackFireSource()
    {
        return backFireSource;
    }
    /* Start engine audio source getter*/
    public AudioSource GetStartEngineSource()
    {
        return startEngineSource;
    }
    /* Tire Bump audio source getter*/
    public AudioSource[] GetTireBumpSource()
    {
        return tireBumpSource;
    }
    /* tires Force to the ground getter*/
    public float tiresForce
    {
        get { return _tiresForce; }
    }
    /* -------------------------------------------------------------------- */

    /* -------------------- [ Create Audio Source Utility ] -------------------- */
    /* creates audio source */
    AudioSource CreateAudioSource (AudioClip clip, bool loop, float volume, bool play, bool playOnAwake, bool noAudioClip, string nameAudio)
    {
        return CreateAudioSource (clip, loop, volume, play, playOnAwake, noAudioClip, nameAudio, Vector3.zero, Quaternion.identity);
    }
    AudioSource CreateAudioSource(AudioClip clip, bool loop, float volume, bool play, bool playOnAwake, bool noAudioClip, string nameAudio, Vector3 pos, Quaternion rot)
    {
        // Returns null when the clip is unassigned. The update methods check the clip field rather
        // than the source, so a clip assigned after Start has no source behind it.
        if (clip == null)
            return null;

        GameObject obj = new GameObject("audio" + nameAudio);
        obj.transform.parent = transform;
        obj.transform.localPosition = pos;
        obj.transform.localRotation = rot;
        obj.AddComponent (typeof (AudioSource));

        if (!noAudioClip)
        {
            obj.GetComponent<AudioSource>().clip = clip;
        }

        obj.GetComponent<AudioSource>().loop = loop;
        obj.GetComponent<AudioSource>().volume = volume;

        // Takes the major version from the Unity version string. From 5 on, every created source
        // is fully 3D. Extra clips override this later with panLevel.
        if (int.Parse(Application.unityVersion.Split('.')[0]) >= 5)
            obj.GetComponent<AudioSource>().spatialBlend = 1;

        if (play)
            obj.GetComponent<AudioSource>().Play();
        else
            obj.GetComponent<AudioSource>().Stop();

        // playOnAwake is set after Play or Stop, so it only matters when the object is enabled
        // again later.
        if (playOnAwake)
            obj.GetComponent<AudioSource>().playOnAwake = true;
        else
            obj.GetComponent<AudioSource>().playOnAwake = false;

        return obj.GetComponent<AudioSource>();
    }
    /* ------------------------------------------------------------------------- */

    void Start ()
    {

        int i = 0;

        // Stores positions in extraAudioClips, so the list must not be reordered or shrunk after
        // Start. The index list is only appended to, so calling Start again would add duplicates.
        foreach (IRDSAudioClips iAudioClip in extraAudioClips)
        {
            if (iAudioClip.events.Contains(IRDSAudioEvents.Physic_Material))
            {
                audioWithMaterialsIndex.Add(i);
            }
            i++;
        }

        scratchVolume = 0;

        //engine & optional audio sources
        //main audio sources
        engineSource = CreateAudioSource(engine, true, 0f, true, true, false, "Engine");
        windSource = CreateAudioSource(wind, true, 0f, true, true, false, "Wind");
        breakSoundSource = CreateAudioSource(breakSound, true, 0f, true, true, false, "BreakSound");
        grassSource = CreateAudioSource(grass, true, 0f, true, true, false, "Grass Sound");
        scratchSource = CreateAudioSource(scratch, true, 0f, true, true, false, "ScratchSound");

        //audio sources with multiple events
        skidSource = CreateAudioSource(skid, true, 0f, true, true, false, "Skid"); //skidding
        gravelSource = CreateAudioSource(gravel, true, 0f, true, true, false, "Gravel");    //gravel

        //extras
        backFireSource = CreateAudioSource(backFire, false, 0f, false, false, false, "BackFire");   //backfire

        //only if the source was created
        if (backFireSource)
            backFireSource.dopplerLevel = backFireDopplerLevel;

        carAudio = CreateAudioSource(crashLowSpeedSound, false, 0f, false, false, false, "Crash");  //crash
        startEngineSource = CreateAudioSource(startEngine, false, 0f, false, false, false, "Start Engine");  //start engine

        policeSirenSource = CreateAudioSource(policeSiren, true, 0f, true, true, false, "Police Siren"); //police Siren

        // Crash cooldown is the longer clip length when both are assigned. Otherwise it keeps the
        // 0.2 s default.
        if (crashLowSpeedSound && crashHighSpeedSound) //if both assigned, set the crash event duration to the longer of the sounds
            crashTime = Mathf.Max(crashLowSpeedSound.length, crashHighSpeedSound.length);
        // Backfire cooldown equals the clip length. It stays 0 when no clip is assigned.
        if (backFire) // if assigned, set the backfire event duration to the sound length
            backFireTime = backFire.length;

        gearsSource = CreateAudioSource(gears, false, 0f, false, false, false, "gears");  //gears
        if (gearsSource)
            gearsSource.dopplerLevel = gearsDopplerLevel;

        //car drivetrain and player's car the script is in
        car = GetComponent<IRDSCarControllInput>();
        drivetrain = GetComponent<IRDSDrivetrain>();

        //tire bumps array
        CreateTireBumpSound();

        //turbo related stuff
        if (drivetrain && drivetrain.PSI != 0)
        {
            turboSource = CreateAudioSource(turbo, true, 0f, true, true, false, "Turbo");               // create turbo source
            blowOffValveSource = CreateAudioSource(blowOffValve, false, 0f, false, false, false, "BlowoffValve");   // create blowoff valve source

            if (blowOffValveSource)
                blowOffValveSource.dopplerLevel = blowOffDopplerLevel;
        }

        if (extraAudioClips.Count != 0)
        {
            foreach (IRDSAudioClips iAudioClip in extraAudioClips)
            {
                iAudioClip.source = CreateAudioSource(iAudioClip.audio, iAudioClip.loop, 0f, iAudioClip.play, iAudioClip.playOnAwake, false, iAudioClip.audioName); // create extra clip source

                // Settings are copied only when a source exists, which is when the clip's main
                // audio is assigned.
                if (iAudioClip.source)
                {
                    iAudioClip.source.bypassEffects = iAudioClip.bypassEffects;
                    iAudioClip.source.priority = iAudioClip.priority;
                    iAudioClip.source.dopplerLevel = iAudioClip.dopplerLevel;
                    iAudioClip.source.maxDistance = iAudioClip.maxDistance;
                    iAudioClip.source.minDistance = iAudioClip.minDistance;
                    iAudioClip.source.panStereo = iAudioClip.pan;
                    // panLevel is written as spatialBlend, replacing the fully 3D default set at
                    // creation.
                    iAudioClip.source.spatialBlend = iAudioClip.panLevel;
                    iAudioClip.source.spread = iAudioClip.spread;
                    iAudioClip.source.rolloffMode = iAudioClip.rolloffMode;
                }
            }
        }

    }

    void Update ()
    {
        // When paused, every source keeps playing at zero volume, so loops resume in place.
        // Volumes that fade by steps restart their fade from 0.
        if (Time.timeScale != 0)
        {
            //speed ratio - affects engine, skid and wind sounds
            speedRatio = car.GetCarSpeed() > 0.1f ? car.GetCarSpeed() / car.GetTopSpeed() : 0f; //return a 0-1 ratio resembling current speed to top speed

            //engine sound //if car have engine
            if (drivetrain && engine)
                engineSoundUpdate();

            //skid sound
            if (skid)
                skidSoundUpdate();

            //gravel skid sound
            if (gravel)
                graveSoundUpdate();

            //grass skid sound
            if (grass)
                GrassSoundUpdate();

            //gear shift sounds
            GearShiftUpdate();

            //scratch sound
            if (scratch)
                ScratchUpdate();

            //turbo stuff - if car has turbo
            if (drivetrain && drivetrain.PSI != 0)
            {
                if (turbo != null && turboSource != null)
                    turboSounsUpdate();

                if (blowOffValve != null)
                    blowOffValveSoundUpdate();
            }

            //start engine sound
            if (drivetrain && drivetrain.startEngine && !startedEngine)
            {
                if (startEngine)
                    StartEngineSound();

                startedEngine = true;
            }
            else if (drivetrain && !drivetrain.startEngine)
                startedEngine = false;  //flag

            //tire bump sound
            UpdateTireBumpSound();

            //wind sound - high speed
            if (wind)
                WindSoundUpdate();

            //breaking sound
            if (breakSound)
                BreakSoundUpdate();

            if (policeSiren)
                PoliceSirenSoundUpdate();

            //process extra audio clip
            if (extraAudioClips.Count != 0)
                ProcessExtraAudioClips();
        }
        else
            silence();

        // This runs after GearShiftUpdate and ProcessExtraAudioClips have read the signal, so each
        // drivetrain shift request is heard for exactly one frame. It also runs while paused, so a
        // shift signalled during a pause is dropped.
        if (car.Drivetrain != null) //prevent shift noise without input or changing gears normaly
            car.Drivetrain.shiftingSoundSignal = shifting = false;
    }

    //silence all audio sources while the game is paused
    void silence()
    {
        //if there's an audio source, change it's volume to 0
        if (engineSource)
            engineSource.volume = 0f;
        if (carAudio)
            carAudio.volume = 0f;
        if (skidSource)
            skidSource.volume = 0f;
        if (turboSource)
            turboSource.volume = 0f;
        if (blowOffValveSource)
            blowOffValveSource.volume = 0f;
        if (gearsSource)
            gearsSource.volume = 0f;
        if (gravelSource)
            gravelSource.volume = 0f;
        if (backFireSource)
            backFireSource.volume = 0f;
        if (breakSoundSource)
            breakSoundSource.volume= 0f;
        if (grassSource)
            grassSource.volume = 0f;
        if (windSource)
            windSource.volume = 0f;
        if (scratchSource)
            scratchSource.volume = 0f;
        if (policeSirenSource)
            policeSirenSource.volume = 0f;
        if (startEngineSource)
            startEngineSource.volume = 0f;
        foreach (AudioSource bumpSource in tireBumpSource)
            if (bumpSource)
                bumpSource.volume = 0f;
        foreach (IRDSAudioClips iAudioClip in extraAudioClips)
            if (iAudioClip.source)
                iAudioClip.source.volume = 0f;
    }

    //creates each tire's audio source during start
    void CreateTireBumpSound()
    {
        // One bump source per wheel, in wheel order. Entries are null when tireBump is unassigned,
        // and every use checks for that.
        tireBumpSource = new AudioSource[car.wheels.Length];        //tire bump sound event amount equals to amount of wheels
        lastTireBumpTime = new float[car.wheels.Length];        //reset last bump time

        int i = 0;
        foreach (IRDSWheel wheelCollider in car.wheels) //create audio source for each wheel
        {
            //each tire bump audio source is offset based on it's wheel collider's position relative to the car
            tireBumpSource[i] = CreateAudioSource(tireBump, false, 0f, false, false, false, "TireBump1", transform.InverseTransformPoint(wheelCollider.transform.position), Quaternion.identity);
            if (tireBumpSource[i])
                tireBumpSource[i].dopplerLevel = tireBumpsDopplerLevel;
            i++;
        }
    }

    //run by Update at runtime. play tires bump sounds
    void UpdateTireBumpSound()
    {
        int i = 0; //index

        _tiresForce = 0;

        for (int j = 0; j < car.wheels.Length; j++) //for each tire bump audio source
        {
            // Average of the two tire forces divided by the load on the wheel. For example Fx 300,
            // Fy 100 and normal force 4000 give 200 / 4000 = 0.05. A zero normal force gives NaN
            // or infinity, which is handled after the loop.
            _tiresForce += ((car.wheels[j].Fx + car.wheels[j].Fy) / 2) / (car.wheels[j].GetNormalForce());

            // A wheel triggers only when the absolute compression ratio exceeds 2. Each wheel
            // keeps its own timestamp, so timeBetweenBumps limits wheels separately.
            if (tireBump && Mathf.Abs(car.wheels[j].compresionRatio) > 2 && (Time.time - lastTireBumpTime[i] > timeBetweenBumps))
            {
                lastTireBumpTime[i] = Time.time;           //bump time = time

                //play at 0-1 volume depending on how much impact there is between tire and ground
                tireBumpSource[i].volume = masterVolume * (Mathf.Clamp01(car.wheels[j].compresionRatio / 10)) * tireBumpVolumeMultiplier;
                tireBumpSource[i].PlayOneShot(tireBump);
            }
            
            // Material contact is only gathered when extra clips exist. oldSuspension chooses
            // which hit result carries the ground collider.
            if (extraAudioClips.Count != 0)
            {
                if (car.wheels[j].oldSuspension)
                {
                    if (car.wheels[j].GetHit().collider != null && audioWithMaterialsIndex.Count != 0)
                    {
                        if (car.wheels[j].GetHit().collider.sharedMaterial != null)
                        {
                            for (int p = 0; p < audioWithMaterialsIndex.Count; p++)
                            {
                                // This compares material references, so the clip's material must
                                // be the same asset the collider shares.
                                if (extraAudioClips[audioWithMaterialsIndex[p]].materialName == (car.wheels[j].GetHit().collider.sharedMaterial))
                                {
                                    extraAudioClips[audioWithMaterialsIndex[p]].isTouchingMaterial = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (car.wheels[j].GetRayHit().collider != null && audioWithMaterialsIndex.Count != 0)
                    {
                        if (car.wheels[j].GetRayHit().collider.sharedMaterial != null)
                        {
                            for (int p = 0; p < audioWithMaterialsIndex.Count; p++)
                            {
                                if (extraAudioClips[audioWithMaterialsIndex[p]].materialName == (car.wheels[j].GetRayHit().collider.sharedMaterial))
                                {
                                    extraAudioClips[audioWithMaterialsIndex[p]].isTouchingMaterial = true;
                                }
                            }
                        }
                    }
                }
            }

            i++;    //index for next wheel
        }

        // With no wheels this is 0 / 0 = NaN, which the next check turns into 0.
        _tiresForce /= car.wheels.Length;

        if (float.IsNaN(_tiresForce))
        {
            _tiresForce = 0;
        }
        else
        {
            // Infinity from an unloaded wheel clamps to 1. Negative sums count by magnitude, so
            // the value is always 0..1.
            _tiresForce = Mathf.Clamp01(Mathf.Abs(_tiresForce));
        }
    }

    /* -------------------- [ Audio Events Update (Engine, Siren, Wind, Breaking, Scratch, Grass, Gravel, Skidding, Crashing, Gear Shifting, Back Firing, Turbo, BlowOff Valve, Start Engine Sound ] -------------------- */

    //engine sound update - run at Update()
    void engineSoundUpdate ()
    {
        // At maxRPM the pitch is engineMinPitch plus engineMaxPitch, so with defaults 0.5 + 1.3 =
        // 1.8. engineMaxPitch is the added span, not the ceiling.
        engineSource.pitch = engineMinPitch + (engineMaxPitch * (drivetrain.rpm/ drivetrain.maxRPM));  //change engine sound pitch based on RPM ratio
        if (drivetrain.rpm >= 0)    //if RPM is positive i.e. engine is on
            engineSource.volume = masterVolume * ((0.4f + 0.6f * drivetrain.rpm / drivetrain.maxRPM) * engineVolumeMultiplier);  //change engine sound volume based on RPM ratio * volume multiplier
        else
            engineSource.volume -= 0.01f;   //engine just off
    }

    void PoliceSirenSoundUpdate()
    {
        if (car.activatePoliceSiren)
        {
            policeSirenSource.volume = masterVolume * policeSirenVolume;
        }
        else
        {
            policeSirenSource.volume = 0;
        }
    }

    /* wind sound update */
    private void WindSoundUpdate()
    {
        // With defaults the pitch goes from 0.5 at rest to 1.8 at top speed.
        windSource.pitch = 0.5f + ((1.3f * speedRatio) * windPitchRatio); // pitch increments depends of speed 
        windSource.volume = speedRatio * windVolume * masterVolume; // volume increments depends of speed
    }

    /* scratch sound update */
    private void ScratchUpdate()
    {
        scratchSource.pitch = UnityEngine.Random.Range(scratchMinPitch, scratchMaxPitch);  // random pitch of scratch sound
        // scratchVolume is set from outside and kept between frames. Only the scratching flag is
        // cleared each frame.
        scratchVolume = Mathf.Clamp01(scratchVolume);
        scratchSource.volume = masterVolume * scratchVolume * scratchVolumeMultiplier * (0.3f + speedRatio);   // volume depends of scratch multiplier and speed

        // scratching is raised only while the scratch is audible.
        if (scratchSource.volume > 0)
        {
            scratching = true;
        }
    }

    /* breaking sound update */
    private void BreakSoundUpdate ()
    {
        if (car.GetBrakeInput() > 0f)
        {
            braking = true;
            if (car.GetCarSpeed () > 0.2f)    //if car has velo
            {
                // Volume is 0.2 + 0.8 × speedRatio, scaled by brake input. Half speed at full
                // brake gives 0.6.
                breakSoundSource.volume = (masterVolume * (0.2f + 0.8f * speedRatio) * (breakSoundVolume * car.GetBrakeInput()));   //crappy method for volume but works
            }
            else       //car stopped
                breakSoundSource.volume -= 0.01f;  //silence
        }
        else
            breakSoundSource.volume -= 0.01f;  //if not braking silence
    }

    /* grass sound update */
    private void GrassSoundUpdate()
    {
        if (car.GetOnGround()) //if driving through grass
        {
            if (car.grassSound) //change pitch and volume of sound based on speed relative to top speed
            {
                grassSource.pitch = Mathf.Clamp(Mathf.Abs(car.GetCarSpeed() / 20), grassMinPitch, grassMaxPitch); 
                // speedRatio × 10 reaches the maximum at 10% of top speed. When moving, volume
                // never drops below grassMinVol. Pitch is speed / 20, so a speed of 10 gives 0.5.
                grassSource.volume = masterVolume * Mathf.Clamp(Mathf.Abs(speedRatio) * 10 * grassVolume, car.GetCarSpeed() > 0.1f ? grassMinVol : 0, grassMaxVol); 
            }
            else //if not on grass, make the volume 0
                grassSource.volume = 0;
        }
        else //if not on grass, make the volume 0
            grassSource.volume = 0;
    }

    /* gravel sound update */
    private void graveSoundUpdate()
    {
        if (car.GetOnGround()) //if driving through gravel
        {
            if (car.gravelSound)
            {   //change pitch and volume of sound based on speed relative to top speed
                gravelSource.pitch = Mathf.Clamp(Mathf.Abs(car.GetCarSpeed() / 20), gravelMinPitch, gravelMaxPitch);
                // Same shaping as the grass sound. Volume is full from 10% of top speed, and
                // gravelMinVol is the floor only while moving.
                gravelSource.volume = masterVolume * (Mathf.Clamp (Mathf.Abs(speedRatio) * 10 * gravelVolumeMultiplier, car.GetCarSpeed () > 0.1f ? gravelMinVol : 0, gravelMaxVol));
            }
            else //if not on gravel, make the volume 0
                gravelSource.volume = 0;
        }
        else //if not on gravel, make the volume 0
			gravelSource.volume = 0;
    }

    /* skid sound update */
    private void skidSoundUpdate ()
    {
        if (isSkid)
        {
            // Pitch is slip / 20, kept within skidMinPitch..skidMaxPitch.
            skidSource.pitch = Mathf.Clamp(Mathf.Abs(car.GetSlipVelo()) / 20, skidMinPitch, skidMaxPitch);
            // The skid is silent until slip × sensitivity exceeds the threshold. With defaults
            // that needs a slip above about 4.3. A slip of 10 gives 0.4, and full volume comes at
            // about 18.6.
            skidSource.volume = masterVolume * (Mathf.Clamp01(Mathf.Abs(car.GetSlipVelo()) * skidEffectsSensitivity - skidEffectsThreshold)) * skidVolumeMultiplier;
        }
        else
            skidSource.volume = 0;
    }

    /* updates turbo sound */
    void turboSounsUpdate ()
    {
        turboSource.pitch = turboMinPitch + turboMaxPitch * drivetrain.rpm / drivetrain.maxRPM; //changed pitch based on rpm
        if (drivetrain.throttle > 0f && drivetrain.Rpm >= 0)    //if the throtlle input is greater than 0 and engine is on
            turboSource.volume = masterVolume * ((turboMinVol + turboMaxVol * drivetrain.throttle) * turboVolumeMultiplier); //change volume based on throttle and multiplier, as well as care about max volume.
        else
            turboSource.volume -= 0.01f;                        //slowly lower volume if conditions not met

        // This extra 0.1 cut is applied every frame after the branch above. Full throttle with
        // default values gives 0.3 + 0.6 = 0.9, then 0.8. With the throttle released the volume
        // falls by 0.11 per frame.
        turboSource.volume = Mathf.Clamp01(turboSource.volume - 0.1f);
    }

    /* updates blowoff valve sound */
    void blowOffValveSoundUpdate ()
    {
        // blowedOff latches, so the valve sounds once per throttle lift. It re-arms only when the
        // throttle plate is back at 0.5 or more.
        if (drivetrain.lastTurboAirPresure > drivetrain.turboAirPresure && drivetrain.throttlePlatePosition < 0.5f && !blowedOff)  //if conditions for blowoff met
        {
            //slide the lastpresure value into the real turbo air presure value
            if (drivetrain.lastTurboAirPresure - drivetrain.turboAirPresure > 2)
            {
                // The volume comes from how close the old pressure was to full boost. Pressure at
                // PSI gives 1 - 0.7 = 0.3, and anything at or below 70% of PSI is silent.
                blowOffValveSource.volume = masterVolume * (Mathf.Clamp01(drivetrain.lastTurboAirPresure / drivetrain.PSI - 0.7f)) * blowOffValveVolumeMultiplier;
                blowOffValveSource.PlayOneShot(blowOffValve, masterVolume);   //play blowoff sound
                blowedOff = true;
                turboBlowingOff = true;
                // Zeroing the drivetrain's previous pressure and RPM stops the drop condition from
                // matching again on the next frame.
                drivetrain.lastTurboAirPresure = 0;
                drivetrain.lastRpm = 0;
            }
        }
        else if (blowedOff && drivetrain.throttlePlatePosition >= 0.5f)  //reset flag
            blowedOff = false;
    }

    /* updates gear shift sounds */
    void GearShiftUpdate ()
    {
        if (car.Drivetrain != null && car.Drivetrain.shiftingSoundSignal)  //if move
        {
            if (gears) //if gear change sound assigned
            {
                gearsSource.volume = masterVolume * gearsVolumeMultiplier;
                gearsSource.PlayOneShot(gears);
            }
            shifting = true;
        }
    }

    /* plays crash sound */
    public void Crash (float volumeFactor)
    {
        // Both crash clips are required. With either unassigned, crashes make no sound and do not
        // set collision.
        if (crashHighSpeedSound == null || crashLowSpeedSound == null)
            return;

        // Cooldown between crash sounds. crashTime is the longer of the two clip lengths, so a new
        // crash cannot cut one short.
        if (Time.time - crashTime > lastCrashTime)  //flag
        {
            collision = true;
            // A factor above 0.9 counts as a high-speed crash. Its volume is 0.5 + 0.5 × factor,
            // so 1.0 gives full volume. Below that, volume follows the factor directly, so 0.5
            // gives half volume.
            if (volumeFactor > 0.9f) //if high speed crash
            {
                carAudio.volume = masterVolume * Mathf.Clamp01((0.5f + volumeFactor * 0.5f) * crashHighVolume);
                carAudio.PlayOneShot(crashHighSpeedSound);
            }
            else             //low speed
            {
                carAudio.volume = masterVolume * Mathf.Clamp01(volumeFactor * crashLowVolume);     
                carAudio.PlayOneShot(crashLowSpeedSound);
            }
            lastCrashTime = Time.time;
        }
    }
    public void BackFire ()  //called when a backfire event occurs
    {
        if (backFire == null)
            return;
        // The cooldown equals the backfire clip length, so backfires never overlap on this source.
        if (drivetrain && Time.time - backFireTime> lastBackFireTime)  //flag
        {
            backfire = true;
            // For example, full RPM and full power give 0.5 + 0.1 = 0.6 before the multipliers.
            backFireSource.volume = masterVolume * ((0.5f * drivetrain.rpm / drivetrain.maxRPM + 0.1f * (drivetrain.currentPower / drivetrain.GetMaxPowerWithTurbo()))) * backFireVolumeMultiplier;
            backFireSource.PlayOneShot(backFire);
            lastBackFireTime = Time.time;
        }
    }

    public void StartEngineSound ()
    {
        // startEngineSource is null when startEngine is unassigned, so callers must have that clip
        // set.
        startEngineSource.volume = masterVolume * startEngineVolume;
        startEngineSource.PlayOneShot(startEngine);
    }

    /* process extra audio clip */
    void ProcessExtraAudioClips()
    {
        for (int i = 0; i < extraAudioClips.Count; i++)
        {
            if (!extraAudioClips[i].source)   //no main clip, no source
                continue;

            switch (extraAudioClips[i].pitchOpt)
            {
                case IRDSAudioPitchOptions.None:
                    extraAudioClips[i].source.pitch = extraAudioClips[i].pitch;
                    break;
                case IRDSAudioPitchOptions.RpmDependent:
                    // With no drivetrain, the pitch keeps its previous value.
                    if (drivetrain)
                        extraAudioClips[i].source.pitch = extraAudioClips[i].minPitch + extraAudioClips[i].maxPitch * (drivetrain.rpm / drivetrain.maxRPM);
                    break;
                case IRDSAudioPitchOptions.SpeedDependent:
                    // Not clamped, so above top speed the pitch exceeds minPitch + maxPitch.
                    extraAudioClips[i].source.pitch = extraAudioClips[i].minPitch + extraAudioClips[i].maxPitch * (car.GetCarSpeed() / car.GetTopSpeed());
                    break;
                case IRDSAudioPitchOptions.ThrottleDependent:
                    if (drivetrain)
                        extraAudioClips[i].source.pitch = extraAudioClips[i].minPitch + extraAudioClips[i].maxPitch * (drivetrain.EngineLoad);
                    break;
                case IRDSAudioPitchOptions.Randomized:
                    extraAudioClips[i].source.pitch = Random.Range(extraAudioClips[i].minPitch, extraAudioClips[i].maxPitch);
                    break;
                case IRDSAudioPitchOptions.Tire_Grip_n_Force:
                    // Average of the slip curve and the tire-force curve. Slip is divided by 20,
                    // the same scale as the skid pitch.
                    extraAudioClips[i].source.pitch = extraAudioClips[i].gripSpeedPitch.Evaluate(Mathf.Abs(car.GetSlipVelo()) / 20);
                    extraAudioClips[i].source.pitch += extraAudioClips[i].tireForcePitch.Evaluate(_tiresForce);

                    extraAudioClips[i].source.pitch /= 2;
                    break;
            }
            switch (extraAudioClips[i].volOpt)
            {
                case IRDSAudioVolumeOptions.None:
                    extraAudioClips[i].source.volume = masterVolume * extraAudioClips[i].volume;
                    break;
                case IRDSAudioVolumeOptions.RpmDependent:
                    if (drivetrain)
                        extraAudioClips[i].source.volume = masterVolume * (extraAudioClips[i].minVol + extraAudioClips[i].maxVol * drivetrain.rpm / drivetrain.maxRPM);
                    break;
                case IRDSAudioVolumeOptions.SpeedDependent:
                    //Minimum speed to make sound
                    if (car.GetCarSpeed() > extraAudioClips[i].volMinSpeed)
                        extraAudioClips[i].source.volume = masterVolume * (extraAudioClips[i].minVol + extraAudioClips[i].maxVol * (car.GetCarSpeed() / extraAudioClips[i].volMaxSpeed));
                    else
                        extraAudioClips[i].source.volume = 0f;

                    break;
                case IRDSAudioVolumeOptions.ThrottleDependent:
                    if (drivetrain)
                        extraAudioClips[i].source.volume = masterVolume * (extraAudioClips[i].minVol + extraAudioClips[i].maxVol * drivetrain.EngineLoad);
                    break;
                case IRDSAudioVolumeOptions.Tire_Grip_n_Force:
                    extraAudioClips[i].source.volume = extraAudioClips[i].gripSpeedVol.Evaluate(Mathf.Abs(car.GetSlipVelo()) / 20);
                    extraAudioClips[i].source.volume *= extraAudioClips[i].tireForceVol.Evaluate(_tiresForce) * extraAudioClips[i].volumeMultiplier;
                    break;
            }

            for (int j = 0; j < extraAudioClips[i].events.Count; j++)
            {
                // Clips flagged playIfImCurrentCar only react while currentCar is true for this
                // frame.
                if ((extraAudioClips[i].playIfImCurrentCar && currentCar) || (!extraAudioClips[i].playIfImCurrentCar))
                {
                    switch (extraAudioClips[i].events[j])
                    {
                        case IRDSAudioEvents.Avoiding:

                            if (avoiding)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.AvoidingLeft:

                            if (avoidingLeft)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.AvoidingRight:

                            if (avoidingRight)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }
                            break;
                        case IRDSAudioEvents.Backfire:

                            if (backfire)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.Braking:

                            if (braking)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }
                            break;
                        case IRDSAudioEvents.Crash:

                            if (collision)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.Physic_Material:
                            bool tempCheck = false;

                            // isTouchingMaterial is set earlier in the same Update by
                            // UpdateTireBumpSound and consumed here. A wheel must touch the
                            // material every frame to keep the clip audible.
                            if (extraAudioClips[i].isTouchingMaterial)
                            {
                                tempCheck = true;
                                extraAudioClips[i].isTouchingMaterial = false;
                            }

                            if (tempCheck)
                            {
                                // Muting keeps a looping source running, so it resumes mid-clip
                                // instead of restarting when contact returns.
                                extraAudioClips[i].source.mute = false;
                            }
                            else
                            {
                                extraAudioClips[i].source.mute = true;
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }
                            break;
                        case IRDSAudioEvents.Overtake:

                            if (overtaking)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.OvertakeLeft:

                            if (overtakingLeft)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.OvertakeRight:

                            if (overtakingRight)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.PlaceOnRace:

                            // Plays only when the race has ended and the final rank matches this
                            // clip's place number.
                            if (raceEnded && racePosition == extraAudioClips[i].endRacePlaceNumber)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.Scratch:

                            if (scratching)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.Shifting:

                            if (shifting)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.shiftingUp:

                            // The up and down shift signals are cleared only after all clips are
                            // processed, so every clip sees them in the same frame.
                            if (car.Drivetrain != null && car.Drivetrain.shiftingUpSoundSignal)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.shiftingDown:

                            if (car.Drivetrain != null && car.Drivetrain.shiftingDownSoundSignal)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.StartEngine:

                            if (startingEngine)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.TurboBlowoff:

                            if (turboBlowingOff)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.WinningRace:

                            if (raceEnded && racePosition == 1)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.LossingRace:

                            if (raceEnded && racePosition != 1)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                        case IRDSAudioEvents.Nitro:

                            if (car.activateNitro)
                            {
                                PlaySoundByEvent(extraAudioClips[i]);
                            }
                            else
                            {
                                extraAudioClips[i].numberOfTimesPlayed = 0;
                            }

                            break;
                    }

                    // The manual on/off control is only checked for a None entry in the events
                    // list. onOffInput must name a button defined in the input settings.
                    if (extraAudioClips[i].events[j] == IRDSAudioEvents.None && extraAudioClips[i].onOffManualCtrl)
                    {
                        bool getButton = false;

                        switch (extraAudioClips[i].buttonEvents)
                        {
                            case IRDSButtonEvents.GetButton:
                                getButton = Input.GetButton(extraAudioClips[i].onOffInput);
                                break;
                            case IRDSButtonEvents.GetButtonDown:
                                getButton = Input.GetButtonDown(extraAudioClips[i].onOffInput);
                                break;
                            case IRDSButtonEvents.GetButtonUp:
                                getButton = Input.GetButtonUp(extraAudioClips[i].onOffInput);
                                break;
                        }

                        // In toggle mode a press flips play and stop, with a 0.2 s lockout.
                        // Without it, a held GetButton would toggle every frame.
                        if (extraAudioClips[i].isSwitch && getButton != false && (Time.time - extraAudioClips[i].lastimeButtonPress) > 0.2f)
                        {
                            extraAudioClips[i].lastimeButtonPress = Time.time;

                            if (extraAudioClips[i].source.isPlaying)
                            {
                                extraAudioClips[i].source.Stop();
                            }
                            else
                            {
                                extraAudioClips[i].source.Play();
                            }
                        }
                        else if(!extraAudioClips[i].isSwitch && getButton != false)
                        {
                            if (!extraAudioClips[i].source.isPlaying && !extraAudioClips[i].playOneShot)
                            {
                                extraAudioClips[i].source.Play();
                            }
                            if (extraAudioClips[i].playOneShot && (Time.time - extraAudioClips[i].lastimeButtonPress) > extraAudioClips[i].rate)
                            {
                                extraAudioClips[i].source.PlayOneShot(extraAudioClips[i].audio);
                                extraAudioClips[i].lastimeButtonPress = Time.time;
                            }
                        }
                        else if(!extraAudioClips[i].isSwitch && !extraAudioClips[i].playOneShot)
                        {
                            extraAudioClips[i].source.Stop();
                        }

                    }
                }
            }

            // This runs after the volume option, so the curves scale that result. Pitch is
            // replaced outright and clamped to the -3..3 range an AudioSource accepts.
            if (extraAudioClips[i].useCurves && extraAudioClips[i].engineDependent && drivetrain)
            {
                extraAudioClips[i].source.volume *= Mathf.Clamp01(extraAudioClips[i].rpmVol.Evaluate(drivetrain.rpm) * extraAudioClips[i].throttleVol.Evaluate(drivetrain.EngineLoad));
                extraAudioClips[i].source.pitch = Mathf.Clamp(extraAudioClips[i].rpmPitch.Evaluate(drivetrain.rpm), -3, 3);

                // Zero RPM forces silence whatever the curves return.
                if (drivetrain.rpm == 0)
                    extraAudioClips[i].source.volume = 0;
            }
        }
        // These flags act as one-frame events. They are cleared only after every extra clip has
        // read them, so anything that sets them must do so again each frame it wants them active.
        // currentCar is cleared too, so playIfImCurrentCar clips stay silent unless it is set
        // every frame. The avoiding, overtaking and race flags are not cleared here.
        backfire = braking = collision = scratching = startingEngine = turboBlowingOff = currentCar = false;
        if (car.Drivetrain != null)
            car.Drivetrain.shiftingDownSoundSignal = car.Drivetrain.shiftingUpSoundSignal = false;
    }

    /* ---------------------------------------------------------- */

    void PlaySoundByEvent(IRDSAudioClips audioClip)
    {
        bool stopAudio = false;

        // Looping clips are never started by events. They only play if their play flag started
        // them in Start, or through manual input.
        if (!audioClip.loop)
        {
            if (audioClip.isPerNumberOfPlays)
            {
                // The counter goes up once per frame the event is active and is reset by the
                // caller on the first inactive frame. For example numberOfPlaysPerEvent 1 plays
                // once per activation, however long the flag stays set.
                if (audioClip.numberOfTimesPlayed < audioClip.numberOfPlaysPerEvent)
                {
                    audioClip.numberOfTimesPlayed++;
                }
                else
                {
                    stopAudio = true;
                }
            }

            if (audioClip.isTimeInterval)
            {
                // At most one shot every timeInterval seconds. When both limits are set, the play
                // count above is used up even on frames this interval blocks.
                if ((Time.time - audioClip.timeInterval) > audioClip.lastTimePlayed && !stopAudio)
                {
                    audioClip.lastTimePlayed = Time.time;
                    audioClip.source.volume = audioClip.source.volume;
                    audioClip.source.pitch = audioClip.source.pitch;
                    // This overwrites the dopplerLevel set in Start for the rest of the session.
                    audioClip.source.dopplerLevel = 0f;
                    audioClip.source.PlayOneShot(audioClip.audio);
                }
            }
            else if(!stopAudio && !audioClip.isTimeInterval)
            {
                audioClip.source.volume = audioClip.source.volume;
                audioClip.source.pitch = audioClip.source.pitch;
                audioClip.source.dopplerLevel = 0f;
                audioClip.source.PlayOneShot(audioClip.audio);
            }
        }
    }
}
