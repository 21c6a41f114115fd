/*
 * Keeps local copies of four sensor and four actuator states, keyed by fixed string ids, and
 * forwards every change to the scene's Mechanism. The setters store the matching field and then
 * call Mechanism, even for an unknown id, which Mechanism logs as well. The getters read the
 * stored copies and return false for unknown ids.
 */
using TMPro;
using UnityEngine;

public class PortManager : MonoBehaviour
{
    [SerializeField]
    private TMP_Text sensorText;

    [SerializeField]
    private TMP_Text atuatorText;

    private bool I0_1 = false;
    private bool I0_2 = false;
    private bool I0_3 = false;
    private bool I0_4 = false;
    private bool Q1_4 = false;
    private bool Q1_5 = false;
    private bool Q1_6 = false;
    private bool Q1_7 = false;
    /// <summary>
    /// Found once in Awake. The setters call it without a null check, so a Mechanism must exist in
    /// the scene when this object wakes.
    /// </summary>
    private Mechanism mechanism;
    private bool isAutomatic = false;

    private void Awake()
    {
        mechanism = FindAnyObjectByType<Mechanism>();
    }

    // Método para atualizar o valor do sensor
    public void SetSensorValue(string sensorName, bool value)
    {
        switch (sensorName)
        {
            case "I0_1":
                I0_1 = value;
                break;
            case "I0_2":
                I0_2 = value;
                break;
            case "I0_3":
                I0_3 = value;
                break;
            case "I0_4":
                I0_4 = value;
                break;
            default:
                Debug.LogWarning("Sensor not found: " + sensorName);
                break;
        }
        mechanism.OnSensorChange(sensorName, value);
    }

    // Método para atualizar o valor do atuador
    public void SetActuatorValue(string actuatorName, bool value)
    {
        switch (actuatorName)
        {
            case "Q1_4":
                Q1_4 = value;
                break;
            case "Q1_5":
                Q1_5 = value;
                break;
            case "Q1_6":
                Q1_6 = value;
                break;
            case "Q1_7":
                Q1_7 = value;
                break;
            default:
                Debug.LogWarning("Actuator not found: " + actuatorName);
                break;
        }
        // Mechanism may ignore a false value while the opposite direction is active, but the flag
        // here is still cleared. GetActuatorValue can therefore read false while the part keeps
        // moving.
        mechanism.OnActuatorChange(actuatorName, value);
    }

    // Method to get the value of a sensor
    public bool GetSensorValue(string sensorName)
    {
        switch (sensorName)
        {
            case "I0_1":
                return I0_1;
            case "I0_2":
                return I0_2;
            case "I0_3":
                return I0_3;
            case "I0_4":
                return I0_4;
            default:
                Debug.LogWarning("[PortManager] Tentativa de ler sensor desconhecido: " + sensorName);
                // An unknown name reads as false, which looks the same as an inactive input.
                return false; // Default to false if not found or error
        }
    }

    // Method to get the value of an actuator
    public bool GetActuatorValue(string actuatorName)
    {
        switch (actuatorName)
        {
            case "Q1_4":
                return Q1_4;
            case "Q1_5":
                return Q1_5;
            case "Q1_6":
                return Q1_6;
            case "Q1_7":
                return Q1_7;
            default:
                Debug.LogWarning("[PortManager] Tentativa de ler atuador desconhecido: " + actuatorName);
                // As with sensors, an unknown actuator name reads as false.
                return false; // Default to false if not found or error
        }
    }
}
