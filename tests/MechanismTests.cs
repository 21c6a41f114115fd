/*
 * Switches the conveyor and punch through PortManager's actuator ports and checks positions,
 * velocities, belt scrolling and sensor inputs after stepped frames; Q1_6 and Q1_7 run the
 * conveyor right and left, Q1_4 and Q1_5 the punch down and up.
 */
using UnityEngine;
using Xunit;

public class MechanismTests : Twin
{
    private Rigidbody BoxBody => scene.Box.GetComponent<Rigidbody>();

    private bool Sensor(string name) => scene.PortManager.GetSensorValue(name);

    [Fact]
    public void ConveyorDrivesTheBoxBothWaysAndScrollsTheBelt()
    {
        // A scaled box of the same size in the world rests on the belt all the same.
        scene.Box.transform.localScale = Vector3.one * 2;
        // 0.25 at scale 2 is the scene's 0.5 world box, so its bottom still meets the belt top at
        // y = 0.
        scene.Box.GetComponent<BoxCollider>().size = Vector3.one * 0.25f;
        Frames(1);
        scene.PortManager.SetActuatorValue("Q1_6", true);
        Frames(10, 0.1f);
        // Ten 0.1 s frames carry the box from 0 to 1: one unit per second.
        Assert.Equal(1f, BoxPosition.x, 2);
        float offsetRight = scene.ConveyorRenderer.material.mainTextureOffset.y;
        Assert.True(offsetRight < 0);

        scene.PortManager.SetActuatorValue("Q1_6", false);
        Assert.Equal(Vector3.zero, BoxBody.linearVelocity);
        scene.PortManager.SetActuatorValue("Q1_7", true);
        scene.PortManager.SetActuatorValue("Q1_6", false); // the other way off leaves it running
        Frames(5, 0.1f);
        // Five 0.1 s frames going left bring it back from 1 to 0.5, and the texture offset climbs
        // as the belt scrolls the other way.
        Assert.Equal(0.5f, BoxPosition.x, 2);
        Assert.True(scene.ConveyorRenderer.material.mainTextureOffset.y > offsetRight);

        // Parar o conveyor zera só o movimento horizontal.
        BoxBody.linearVelocity = new Vector3(-1, -0.5f, 0);
        scene.PortManager.SetActuatorValue("Q1_7", false);
        Assert.Equal(new Vector3(0, -0.5f, 0), BoxBody.linearVelocity);
    }

    [Fact]
    public void ConveyorLeavesABoxThatIsNotOnIt()
    {
        Frames(1);
        // Its bottom is now at y = 1, a unit above the belt top, so the running conveyor must
        // leave x at exactly 0.
        scene.Box.transform.position += Vector3.up;
        scene.PortManager.SetActuatorValue("Q1_6", true);
        Frames(10, 0.1f);
        Assert.Equal(0f, BoxPosition.x);
    }

    [Fact]
    public void PunchGoesDownStopsAndGoesUp()
    {
        Frames(1);
        // Tagged Box, the punch with its top at 2 lies inside I0_2's trigger, which spans y 1.9 to
        // 2.1.
        Assert.True(Sensor("I0_2"));
        scene.PortManager.SetActuatorValue("Q1_4", true);
        Frames(25);
        // In 0.5 s the centre drops from 1.5 to 1, where the lower end at 0.5 rests on the box top
        // at 0.25 + 0.25.
        Assert.Equal(1f, scene.Punch.transform.position.y, 2);
        Assert.True(Sensor("I0_1") && !Sensor("I0_2"));

        scene.PortManager.SetActuatorValue("Q1_4", false);
        Frames(10);
        Assert.Equal(1f, scene.Punch.transform.position.y, 2);

        scene.PortManager.SetActuatorValue("Q1_5", true);
        scene.PortManager.SetActuatorValue("Q1_4", false); // the other way off leaves it running
        Frames(45);
        // 0.9 s at one unit per second lift the centre from 1 to 1.9: the top at 2.4 overlaps I0_2
        // and the bottom at 1.4 clears I0_1's 0.55 to 0.65.
        Assert.True(Sensor("I0_2") && !Sensor("I0_1"));
        scene.PortManager.SetActuatorValue("Q1_5", false);
        Frames(10);
        Assert.Equal(1.9f, scene.Punch.transform.position.y, 2);
    }

    [Fact]
    public void ResetPutsBoxAndPunchBackAtTheirResetPoints()
    {
        Frames(1);
        scene.PortManager.SetActuatorValue("Q1_4", true);
        scene.PortManager.SetActuatorValue("Q1_6", true);
        scene.Box.transform.position = new Vector3(1, 1, 0);
        BoxBody.linearVelocity = Vector3.one;
        BoxBody.angularVelocity = Vector3.one;
        BoxBody.isKinematic = true;
        scene.Punch.transform.position = new Vector3(0, 0.7f, 0);
        scene.Punch.GetComponent<Rigidbody>().linearVelocity = Vector3.down;

        // Reset returns both to where the scene put them when built, (0, 0.25, 0) and (0, 1.5, 0),
        // with motion cleared and the box no longer kinematic.
        scene.Mechanism.ResetMechanismState();
        Frames(5); // the movements were stopped

        Assert.Equal(new Vector3(0, 0.25f, 0), BoxPosition);
        Assert.Equal(Vector3.zero, BoxBody.linearVelocity);
        Assert.Equal(Vector3.zero, BoxBody.angularVelocity);
        Assert.False(BoxBody.isKinematic);
        Assert.Equal(new Vector3(0, 1.5f, 0), scene.Punch.transform.position);
        Assert.Equal(Vector3.zero, scene.Punch.GetComponent<Rigidbody>().linearVelocity);
    }

    [Fact]
    public void UnknownPortNamesAreWarnedAndReadAsZero()
    {
        // An unknown port is still answered OK and read as 0; the warnings below show that both
        // PortManager and Mechanism report it.
        Assert.StartsWith("OK", Get("/set_actuator?name=Q9_9&value=1"));
        Assert.Equal("VALUE:0", Get("/get_actuator?name=Q9_9"));
        Assert.Equal("VALUE:0", Get("/get_sensor?name=I9_9"));
        scene.PortManager.SetSensorValue("I9_9", true);

        Assert.Contains("[Warning] Actuator not found: Q9_9", Log);
        Assert.Contains("[Warning] [Mechanism] ID de atuador desconhecido: 'Q9_9'.", Log);
        Assert.Contains("[Warning] [PortManager] Tentativa de ler atuador desconhecido: Q9_9", Log);
        Assert.Contains("[Warning] [PortManager] Tentativa de ler sensor desconhecido: I9_9", Log);
        Assert.Contains("[Warning] Sensor not found: I9_9", Log);
        Assert.Contains("[Warning] [Mechanism] ID de sensor desconhecido: 'I9_9'.", Log);
    }
}
