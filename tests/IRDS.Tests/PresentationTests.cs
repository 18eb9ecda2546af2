using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The presentation jobs through the real classes: camera, sound, visuals with skid marks, damage.
public class PresentationTests
{
    readonly ITestOutputHelper output;
    public PresentationTests(ITestOutputHelper output) { this.output = output; }

    // Mean displacement of the body mesh's vertices at one end (front: z > 0) from where they were.
    static float Dent(Vector3[] before, GameObject car, bool front)
    {
        Vector3[] after = car.GetComponent<MeshFilter>().mesh.vertices;
        return Enumerable.Range(0, before.Length).Where(i => before[i].z > 0 == front).Average(i => (after[i] - before[i]).magnitude);
    }

    static float Moved(GameObject car, string part, Vector3 from) { return (car.transform.Find(part).localPosition - from).magnitude; }

    // Car a, on a flat ground, driven at full throttle from `gap` metres into the back of car b, which stands still.
    float[] RearEnd(float gap, bool repair)
    {
        Engine.Reset();
        IRDSStatistics.canRace = true;   // the automatic gearbox shifts once the race runs
        try
        {
            GameObject a = null, b = null;
            Engine.Load(() =>
            {
                new GameObject("Ground").AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
                GameObject.Find("Ground").transform.position = new Vector3(0, -0.5f, 0);
                GameObject template = ExampleCar.Build();
                a = (GameObject)UnityEngine.Object.Instantiate(template, new Vector3(0, 0.05f, 0), Quaternion.identity);
                b = (GameObject)UnityEngine.Object.Instantiate(template, new Vector3(0, 0.05f, 4.4f + gap), Quaternion.identity);
                a.SetActive(true);
                b.SetActive(true);
            });
            Engine.Run(1f);
            Vector3[] meshA = a.GetComponent<MeshFilter>().mesh.vertices, meshB = b.GetComponent<MeshFilter>().mesh.vertices;
            Vector3 bumperFront = a.transform.Find("BumperFront").localPosition, bumperRear = a.transform.Find("BumperRear").localPosition;
            var input = a.GetComponent<IRDSCarControllInput>();
            IRDSCarDamage damageA = a.GetComponent<IRDSCarDamage>(), damageB = b.GetComponent<IRDSCarDamage>();
            input.StartEngine();
            Engine.Run(1.5f);
            input.setThrottleInput(1f);
            float speed = 0;
            Assert.True(Engine.RunUntil(() => { speed = Math.Max(speed, input.GetCarSpeed()); return damageA.totalDamage > 0; }, 10f));
            input.setThrottleInput(0f);
            input.setBrakeInput(1f);
            Engine.Run(0.5f);
            float[] dents = { Dent(meshA, a, true), Dent(meshB, b, false), Dent(meshA, a, false), Dent(meshB, b, true),
                Moved(a, "BumperFront", bumperFront), Moved(b, "BumperRear", bumperRear), Moved(a, "BumperRear", bumperRear), Moved(b, "BumperFront", bumperFront) };
            output.WriteLine("hit at " + speed + " m/s: damage " + damageA.totalDamage + " / " + damageB.totalDamage + "; dents (a front, b rear, a rear, b front, bumpers likewise) " + string.Join(", ", dents.Select(d => d.ToString("F3"))));
            if (repair)
            {
                damageA.repair = true;
                Engine.Run(3f);
                Assert.Equal(0f, Dent(meshA, a, true));
                Assert.Equal(0f, Moved(a, "BumperFront", bumperFront));
                Assert.False(damageA.repair);
            }
            Assert.Equal(0, Engine.exceptionCount);
            return dents;
        }
        finally { IRDSStatistics.canRace = false; }
    }

    [Fact]
    public void DamageDentsTheCarsNearTheContactHarderHitsMoreAndRepairs()
    {
        float[] soft = RearEnd(3f, false), hard = RearEnd(20f, true);
        foreach (float[] d in new[] { soft, hard })
        {
            Assert.True(d[0] > 0.1f && d[1] > 0.1f && d[4] > 0.05f && d[5] > 0.05f);   // a's front and b's rear, where they touched
            Assert.True(d[2] == 0f && d[3] == 0f && d[6] == 0f && d[7] == 0f);          // the far ends untouched
        }
        Assert.True(hard[0] > soft[0] + 0.1f && hard[1] > soft[1] + 0.1f && hard[4] > soft[4] && hard[5] > soft[5]);
    }
}
