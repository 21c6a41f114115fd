using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// A cena do gêmeo digital, montada em código como o arquivo de cena da Unity a montaria:
// objetos, componentes e os campos serializados dos scripts.
public class Scene
{
    public const int ConveyorSurfaceLayer = 6;

    public readonly GameObject Box;
    public readonly GameObject Punch;
    public readonly Renderer ConveyorRenderer;
    public readonly Dictionary<string, Sensor> Sensors = new Dictionary<string, Sensor>();
    public readonly PortManager PortManager;
    public readonly Mechanism Mechanism;
    public readonly FPSLimiter FPSLimiter;

    // deviceAddress: endereço da estação física; se nulo, nenhum post HTTP é enviado.
    public Scene(int serverPort, string deviceAddress = null)
    {
        // Conveyor: topo do collider em y = 0, de x = -2 a x = 2, na layer da superfície do conveyor
        GameObject conveyor = Body("Conveyor", new Vector3(0, -0.05f, 0), new Vector3(4, 0.1f, 1));
        conveyor.layer = ConveyorSurfaceLayer;
        ConveyorRenderer = conveyor.AddComponent<Renderer>();
        ConveyorRenderer.material = new Material { mainTexture = new Texture2D(1, 1) };

        // Caixa apoiada no conveyor, debaixo do punch
        Box = Body("Box", new Vector3(0, 0.25f, 0), new Vector3(0.5f, 0.5f, 0.5f));
        Box.tag = "Box";
        Box.AddComponent<Rigidbody>();

        // Punch acima da caixa (extremidade inferior em y = 1); o Sensor só reage à tag "Box"
        Punch = Body("Punch", new Vector3(0, 1.5f, 0), new Vector3(0.2f, 1, 0.2f));
        Punch.tag = "Box";
        Punch.AddComponent<Rigidbody>();

        AddSensor("I0_2", new Vector3(0, 2, 0), new Vector3(0.3f, 0.2f, 0.3f)); // punch em cima
        AddSensor("I0_1", new Vector3(0, 0.6f, 0), new Vector3(0.3f, 0.1f, 0.3f)); // punch embaixo
        AddSensor("I0_3", new Vector3(1.6f, 0.25f, 0), new Vector3(0.2f, 0.5f, 1)); // extremidade direita
        AddSensor("I0_4", new Vector3(-1.6f, 0.25f, 0), new Vector3(0.2f, 0.5f, 1)); // extremidade esquerda

        GameObject controller = new GameObject("Controller");
        PortManager = controller.AddComponent<PortManager>();
        Mechanism = controller.AddComponent<Mechanism>();
        Serialize(Mechanism, "punch", Punch);
        Serialize(Mechanism, "box", Box);
        Serialize(Mechanism, "conveyorRenderer", ConveyorRenderer);
        Serialize(Mechanism, "conveyorSurfaceLayerMask", (LayerMask)(1 << ConveyorSurfaceLayer));
        Serialize(Mechanism, "boxResetPoint", Point("Box Reset Point", Box.transform.position));
        Serialize(Mechanism, "punchResetPoint", Point("Punch Reset Point", Punch.transform.position));
        Serialize(Mechanism, "enviarPostsHttpControladoPelaUI", deviceAddress != null);
        controller.AddComponent<PythonInterfaceServer>().serverPort = serverPort;
        HTTPPostManager httpPostManager = controller.AddComponent<HTTPPostManager>();
        if (deviceAddress != null)
            Serialize(httpPostManager, "ipAddress", deviceAddress);
        FPSLimiter = controller.AddComponent<FPSLimiter>();
    }

    private static GameObject Body(string name, Vector3 position, Vector3 size)
    {
        GameObject body = Point(name, position).gameObject;
        body.AddComponent<BoxCollider>().size = size;
        return body;
    }

    private static Transform Point(string name, Vector3 position)
    {
        Transform point = new GameObject(name).transform;
        point.position = position;
        return point;
    }

    private void AddSensor(string sensorName, Vector3 position, Vector3 size)
    {
        GameObject trigger = Body("Sensor " + sensorName, position, size);
        trigger.GetComponent<BoxCollider>().isTrigger = true;
        Sensor sensor = trigger.AddComponent<Sensor>();
        Serialize(sensor, "sensorName", sensorName);
        Serialize(sensor, "activeHigh", true);
        Sensors[sensorName] = sensor;
    }

    // Como o carregamento da cena da Unity, preenche um campo [SerializeField] privado.
    public static void Serialize(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
