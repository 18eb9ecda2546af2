using System.Collections.Generic;
using UnityEngine;

//Surfaces of the track (friction, rolling resistance, bump and sink) and the skid marks and particles the wheels leave on them.
//The skid marks are one mesh (on this object's MeshFilter, the object at the world's origin) of at most maxMarks segments, the oldest overwritten.
//Smoke, grass and powder are emitted by the first emitter's shuriken of the track, grass and sand surfaces; the sparks are the child "Sparks".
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

    public int maxMarks = 1024;
    public float groundOffset = 0.02f;
    public float minDistance = 0.1f;
    public float particleSpacing = 0.2f;
    public int maxParticlesPerEmit = 20;

    private class MarkSection
    {
        public Vector3 pos;
        public Vector3 posl;
        public Vector3 posr;
        public float intensity;
        public int lastIndex;
        public int serial;
    }

    private MarkSection[] marks;
    private int numMarks;
    private bool updated;
    private Mesh mesh;

    void Awake()
    {
        marks = new MarkSection[maxMarks];
        GetComponent<MeshFilter>().mesh = new Mesh();
        mesh = GetComponent<MeshFilter>().mesh;
    }

    //Adds a segment at pos joined to the segment lastIndex (-1 starts a strip); returns the index to pass back on the next call.
    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex, float width)
    {
        MarkSection last = lastIndex >= 0 ? marks[lastIndex] : null;
        if (last != null && (pos - last.pos).sqrMagnitude < minDistance * minDistance)
        {
            return lastIndex;
        }
        int index = numMarks % maxMarks;
        MarkSection mark = new MarkSection();
        mark.pos = pos + normal * groundOffset;
        mark.posl = mark.posr = mark.pos;
        mark.intensity = Mathf.Clamp01(intensity);
        mark.lastIndex = lastIndex;
        mark.serial = numMarks;
        if (last != null)
        {
            Vector3 right = Vector3.Cross(normal, mark.pos - last.pos).normalized * width * 0.5f;
            mark.posl = mark.pos - right;
            mark.posr = mark.pos + right;
            if (last.lastIndex == -1)
            {
                last.posl = last.pos - right;
                last.posr = last.pos + right;
            }
        }
        marks[index] = mark;
        numMarks++;
        updated = true;
        return index;
    }

    void LateUpdate()
    {
        if (!updated)
        {
            return;
        }
        updated = false;
        int count = Mathf.Min(numMarks, maxMarks);
        Vector3[] vertices = new Vector3[count * 4];
        Color[] colors = new Color[count * 4];
        List<int> triangles = new List<int>();
        for (int i = 0; i < count; i++)
        {
            MarkSection mark = marks[i];
            MarkSection last = mark.lastIndex >= 0 ? marks[mark.lastIndex] : null;
            //a segment is drawn from the one it joins, unless that one has been overwritten since
            if (last == null || last.serial >= mark.serial)
            {
                last = mark;
            }
            else
            {
                triangles.AddRange(new int[] { i * 4, i * 4 + 2, i * 4 + 1, i * 4 + 2, i * 4 + 3, i * 4 + 1 });
            }
            vertices[i * 4] = last.posl;
            vertices[i * 4 + 1] = last.posr;
            vertices[i * 4 + 2] = mark.posl;
            vertices[i * 4 + 3] = mark.posr;
            colors[i * 4] = colors[i * 4 + 1] = new Color(0f, 0f, 0f, last.intensity);
            colors[i * 4 + 2] = colors[i * 4 + 3] = new Color(0f, 0f, 0f, mark.intensity);
        }
        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.triangles = triangles.ToArray();
    }

    public Vector3 addSmoke(Vector3 pos, Vector3 normal, float intensity, Vector3 velocity, float slip, Vector3 lastPos, float lastEmitTime, float radius, bool atTire)
    {
        return EmitOn(trackPhysicMaterial, pos, intensity, lastPos, lastEmitTime);
    }

    public Vector3 addGrass(Vector3 pos, Vector3 normal, float amount, Vector3 velocity, Transform wheel, Vector3 lastPos, float lastEmitTime)
    {
        return EmitOn(grassPhysicMaterial, pos, amount, lastPos, lastEmitTime);
    }

    public Vector3 addPowder(Vector3 pos, Vector3 normal, float amount, Vector3 velocity, Transform wheel, Vector3 lastPos, float lastEmitTime)
    {
        return EmitOn(sandPhysicMaterial, pos, amount, lastPos, lastEmitTime);
    }

    public Vector3 addParticle(Vector3 pos, Vector3 normal, float amount, Vector3 velocity, IRDSWheel wheel, Vector3 lastPos, float lastEmitTime, int materialIndex, int emitterIndex)
    {
        return Emit(physicsMaterials[materialIndex].newParticlesEmitters[emitterIndex].shuriken, pos, amount, lastPos, lastEmitTime);
    }

    private Vector3 EmitOn(PhysicMaterialSettings surface, Vector3 pos, float amount, Vector3 lastPos, float lastEmitTime)
    {
        return Emit(surface.newParticlesEmitters.Count > 0 ? surface.newParticlesEmitters[0].shuriken : null, pos, amount, lastPos, lastEmitTime);
    }

    //Emits particles along the way from the last emit position (when it was emitting in the last frame) to pos, as many as amount and distance give.
    private Vector3 Emit(ParticleSystem system, Vector3 pos, float amount, Vector3 lastPos, float lastEmitTime)
    {
        if (system == null || amount <= 0)
        {
            return pos;
        }
        if (lastEmitTime < 0 || Time.time - lastEmitTime > Time.deltaTime * 2f)
        {
            lastPos = pos;
        }
        int count = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(amount) * Vector3.Distance(lastPos, pos) / particleSpacing) + 1, 1, maxParticlesPerEmit);
        for (int i = 1; i <= count; i++)
        {
            system.transform.position = Vector3.Lerp(lastPos, pos, (float)i / count);
            system.Emit(1);
        }
        return pos;
    }
}
