using System.Collections.Generic;
using UnityEngine;

//Surfaces of the track (friction, rolling resistance, bump and sink) and the skid marks and particles the wheels leave on them.
public class IRDSSkidmarks : MonoBehaviour
{
    [System.Serializable]
    public class ParticlesEmitter
    {
        public ParticleSystem shurikenTire;
        public ParticleSystem shuriken;
    }

    [System.Serializable]
    public class PhysicMaterialSettings
    {
        public PhysicMaterial physicsMaterials;
        public float bumpFactor;
        public float rollingResistCoef;
        public float sinkFactor;
        public float noMaterialFriction = 1;
        public bool useTrackParticles;
        public bool useGrassParticles;
        public bool useSandParticles;
        public List<ParticlesEmitter> newParticlesEmitters = new List<ParticlesEmitter>();
    }

    public List<PhysicMaterialSettings> physicsMaterials = new List<PhysicMaterialSettings>();
    public PhysicMaterialSettings trackPhysicMaterial = new PhysicMaterialSettings();
    public PhysicMaterialSettings grassPhysicMaterial = new PhysicMaterialSettings();
    public PhysicMaterialSettings sandPhysicMaterial = new PhysicMaterialSettings();
    public PhysicMaterialSettings grassSandPhysicMaterial = new PhysicMaterialSettings();
    public PhysicMaterialSettings defaulNoPhysicMaterial = new PhysicMaterialSettings();

    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex, float width)
    {
        return lastIndex;
    }

    public Vector3 addSmoke(Vector3 pos, Vector3 normal, float intensity, Vector3 velocity, float slip, Vector3 lastPos, float lastEmitTime, float radius, bool atTire)
    {
        return lastPos;
    }

    public Vector3 addGrass(Vector3 pos, Vector3 normal, float amount, Vector3 velocity, Transform wheel, Vector3 lastPos, float lastEmitTime)
    {
        return lastPos;
    }

    public Vector3 addPowder(Vector3 pos, Vector3 normal, float amount, Vector3 velocity, Transform wheel, Vector3 lastPos, float lastEmitTime)
    {
        return lastPos;
    }

    public Vector3 addParticle(Vector3 pos, Vector3 normal, float amount, Vector3 velocity, IRDSWheel wheel, Vector3 lastPos, float lastEmitTime, int materialIndex, int emitterIndex)
    {
        return lastPos;
    }
}
