/*
 * Mirrors a trigger collider into a named PortManager sensor: writes the inactive level at start,
 * the active level when a "Box"-tagged collider enters, and the inactive level when one exits.
 */
using UnityEngine;

public class Sensor : MonoBehaviour
{
    [SerializeField] private string sensorName;
    /// <summary>
    /// True makes the sensor read true while a box is inside; false inverts both levels.
    /// </summary>
    [SerializeField] private bool activeHigh;
    private PortManager portManager;

    private void Start()
    {
        portManager = FindAnyObjectByType<PortManager>();

        portManager.SetSensorValue(sensorName, !activeHigh);
    }

    private void OnTriggerEnter(Collider other) {

        if (!other.gameObject.CompareTag("Box"))
            return;

        portManager.SetSensorValue(sensorName, activeHigh);
    }
    private void OnTriggerExit(Collider other) {

        if (!other.gameObject.CompareTag("Box"))
            return;

        portManager.SetSensorValue(sensorName, !activeHigh);
    }
}
