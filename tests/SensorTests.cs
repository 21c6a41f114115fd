/*
 * Places the box inside and outside sensor triggers by hand and checks the inputs read after the
 * next frame.
 */
using UnityEngine;
using Xunit;

public class SensorTests : Twin
{
    [Fact]
    public void BoxEnteringAndLeavingSetsTheInput()
    {
        Frames(1);
        Assert.False(scene.PortManager.GetSensorValue("I0_3"));
        // At x = 1.5 the box spans 1.25 to 1.75, overlapping I0_3's trigger from 1.5 to 1.7; at x
        // = 3 it is clear.
        scene.Box.transform.position = new Vector3(1.5f, 0.25f, 0);
        Frames(1);
        Assert.True(scene.PortManager.GetSensorValue("I0_3"));
        Assert.True(scene.Mechanism.IsConveyorRightSensorActive);
        scene.Box.transform.position = new Vector3(3, 0.25f, 0);
        Frames(1);
        Assert.False(scene.PortManager.GetSensorValue("I0_3"));
        Assert.False(scene.Mechanism.IsConveyorRightSensorActive);
    }

    [Fact]
    public void ActiveLowSensorReadsOneUntilTheBoxEnters()
    {
        // Active low inverts the input, so it reads 1 while nothing is inside.
        Scene.Serialize(scene.Sensors["I0_4"], "activeHigh", false);
        Frames(1);
        Assert.True(scene.PortManager.GetSensorValue("I0_4"));
        scene.Box.transform.position = new Vector3(-1.5f, 0.25f, 0);
        Frames(1);
        Assert.False(scene.PortManager.GetSensorValue("I0_4"));
        Assert.False(scene.Mechanism.IsConveyorLeftSensorActive);
    }

    [Fact]
    public void ObjectWithoutTheBoxTagIsIgnored()
    {
        scene.Box.tag = "Untagged";
        scene.Box.transform.position = new Vector3(1.5f, 0.25f, 0);
        Frames(2);
        Assert.False(scene.PortManager.GetSensorValue("I0_3"));
    }
}
