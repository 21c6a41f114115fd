/*
 * Drives a physics-simulated punch that moves up and down and a conveyor that pushes a box left or
 * right, in response to string-keyed actuator and sensor events. OnActuatorChange starts or stops
 * per-frame coroutines that write Rigidbody velocities. Each start first cancels the running
 * coroutine of the same kind, so at most one punch loop and one conveyor loop run at a time. The
 * conveyor pushes the box only while an overlap test under the box hits the conveyor surface
 * layers, and it scrolls the belt texture each frame. Commands can be mirrored as HTTP posts
 * through an HTTPPostManager found in Start, and Awake caches the components and starting poses
 * that the reset methods restore.
 */
using System.Collections;
using UnityEngine;

public class Mechanism : MonoBehaviour
{
    [Header("Referências de Componentes")]
    [Tooltip("O GameObject que representa o punch. DEVE ter um componente Rigidbody.")]
    [SerializeField]
    private GameObject punch;

    [Tooltip(
        "O GameObject que representa a caixa no conveyor. Deve ter um Rigidbody (não cinemático) e um Collider."
    )]
    [SerializeField]
    private GameObject box;

    [Tooltip("O Renderer da malha do conveyor para o scroll da textura.")]
    [SerializeField]
    private Renderer conveyorRenderer;

    [Header("Configurações de Movimento")]
    [Tooltip("Velocidade com que o punch se move para cima e para baixo.")]
    [SerializeField]
    private float punchMoveSpeed = 1f;

    [Tooltip(
        "Velocidade alvo para a caixa no conveyor quando movida ativamente pela simulação física do conveyor."
    )]
    [SerializeField]
    private float conveyorTargetSpeed = 1f;

    [Tooltip(
        "Fator para ajustar a rapidez com que a textura do conveyor rola em relação à velocidade efetiva da caixa no conveyor."
    )]
    [SerializeField]
    private float conveyorTextureScrollFactor = 0.165f;

    [Header("Deteção de Suporte da Caixa")]
    [Tooltip(
        "LayerMask para o que é considerado uma 'Superfície do Conveyor' que pode suportar e mover a caixa."
    )]
    [SerializeField]
    private LayerMask conveyorSurfaceLayerMask;

    [Tooltip(
        "Deslocamento do pivot da caixa para o centro da área de verificação de suporte (relativo ao espaço local da caixa). Calculado no Awake se Vector3.zero."
    )]
    [SerializeField]
    private Vector3 boxSupportCheckOffset = Vector3.zero;

    /// <summary>
    /// Used as world-size half extents by Physics.CheckBox and by the gizmo, so the box's transform
    /// does not scale them.
    /// </summary>
    [Tooltip(
        "Metade das extensões (metade do tamanho) da área usada para a verificação de suporte. Calculado no Awake se Vector3.zero."
    )]
    [SerializeField]
    private Vector3 boxSupportCheckHalfExtents = Vector3.zero;

    [Header("Configuração de Reset")]
    [Tooltip(
        "O Transform que define a posição e rotação inicial para a caixa quando resetada. Se nulo, usa a pose inicial da cena."
    )]
    [SerializeField]
    private Transform boxResetPoint;

    [Tooltip(
        "O Transform que define a posição e rotação inicial para o punch quando resetado. Se nulo, usa a pose inicial da cena."
    )]
    [SerializeField]
    private Transform punchResetPoint;

    [Header("Comunicação Externa")]
    [Tooltip(
        "Se marcado, o mecanismo tentará enviar posts HTTP através do HTTPPostManager ao executar certas ações. Controlado via Inspector do Unity."
    )]
    [SerializeField]
    private bool enviarPostsHttpControladoPelaUI = false;

    // Movimento
    private Coroutine punchMovementCoroutine;
    /// <summary>
    /// Set when a conveyor coroutine starts and cleared by StopConveyorInternal. The coroutine's
    /// loop keeps running while this is non-null, and the punch handle works the same way.
    /// </summary>
    private Coroutine conveyorMovementCoroutine;
    /// <summary>
    /// OnActuatorChange reads this so that releasing one direction's actuator doesn't stop motion
    /// in the opposite direction.
    /// </summary>
    private Vector3 punchMoveDirection; // Direção do movimento ativo do punch (zero se parado)
    private ConveyorCommandDirection conveyorCommand; // Sentido ativo do conveyor (None se parado)

    // Serviços Externos
    private HTTPPostManager httpPostManager;

    // Componentes da Caixa
    private Rigidbody boxRigidbody;
    private Collider boxCollider;

    // Componentes do Punch
    private Rigidbody punchRigidbody;

    // Pose Inicial da Caixa
    private Vector3 initialBoxLocalPosition;
    private Quaternion initialBoxLocalRotation;

    // Pose Inicial do Punch
    private Vector3 initialPunchPosition;
    /// <summary>
    /// World pose of the punch captured in Awake, used by ResetPunchState when punchResetPoint is
    /// not set.
    /// </summary>
    private Quaternion initialPunchRotation;

    // Propriedades para estado dos sensores (Serão atualizadas por OnSensorChange)
    public bool IsPunchDownSensorActive { get; private set; }
    /// <summary>
    /// The four sensor properties only record the last value passed to OnSensorChange. Nothing in
    /// this class reads them to start or stop motion.
    /// </summary>
    public bool IsPunchUpSensorActive { get; private set; }
    public bool IsConveyorRightSensorActive { get; private set; }
    public bool IsConveyorLeftSensorActive { get; private set; }

    /// <summary>
    /// Validates references and caches components and starting poses. Problems are logged rather
    /// than thrown, so the other methods guard against a null punch, box, rigidbody or collider
    /// before using them.
    /// </summary>
    void Awake()
    {
        // Validação e inicialização do Punch
        if (punch == null)
        {
            Debug.LogError("[Mechanism] ERRO: GameObject do Punch não atribuído!", this);
        }
        else
        {
            punchRigidbody = punch.GetComponent<Rigidbody>();
            // A missing Rigidbody is only logged. The pose is still captured, so resets can still
            // move the punch through its transform.
            if (punchRigidbody == null)
                Debug.LogError(
                    "[Mechanism] ERRO: GameObject do Punch não tem um componente Rigidbody! Adicione um Rigidbody ao GameObject do Punch para movimento baseado em física.",
                    this
                );
            // Captured in world space even if the punch has a parent.
            initialPunchPosition = punch.transform.position;
            initialPunchRotation = punch.transform.rotation;
        }

        // Validação do Conveyor Renderer
        if (conveyorRenderer == null)
            Debug.LogWarning(
                "[Mechanism] AVISO: Renderer do Conveyor não atribuído. Animação de textura pode não funcionar.",
                this
            );
        else if (
            !LayerMask.LayerToName(conveyorRenderer.gameObject.layer).Equals("Conveyor Surface")
            && conveyorSurfaceLayerMask.value != 0
            && !IsLayerInMask(conveyorRenderer.gameObject.layer, conveyorSurfaceLayerMask)
        ) // Verifica se a layer está na máscara
            Debug.LogWarning(
                $"[Mechanism] Layer do Conveyor Renderer ('{LayerMask.LayerToName(conveyorRenderer.gameObject.layer)}') não está na 'Conveyor Surface Layer Mask' selecionada ('{LayerMaskToString(conveyorSurfaceLayerMask)}'). A deteção de suporte da caixa pode falhar.",
                conveyorRenderer.gameObject
            );

        // Validação e inicialização da Caixa
        if (box == null)
        {
            Debug.LogError("[Mechanism] ERRO: GameObject da Caixa não atribuído!", this);
        }
        else
        {
            boxRigidbody = box.GetComponent<Rigidbody>();
            boxCollider = box.GetComponent<Collider>();

            // Both lookups run on the box object itself, not on its children.
            if (boxRigidbody == null)
                Debug.LogError("[Mechanism] ERRO: Rigidbody da Caixa não encontrado!", this);
            if (boxCollider == null)
                Debug.LogWarning(
                    "[Mechanism] AVISO: Collider da Caixa não encontrado. Interações físicas podem não ocorrer corretamente.",
                    this
                );

            // A parented box stores its local pose, so a reset lands at the same spot relative to
            // the parent even if the parent has moved. An unparented box stores world values in
            // the same fields.
            if (box.transform.parent != null)
            {
                initialBoxLocalPosition = box.transform.localPosition;
                initialBoxLocalRotation = box.transform.localRotation;
            }
            else
            {
                initialBoxLocalPosition = box.transform.position;
                initialBoxLocalRotation = box.transform.rotation;
            }

            // The derived sizes come from the collider's world bounds, so they can only be
            // computed when a collider exists. In any case, CheckIfBoxIsSupportedByConveyor
            // returns false whenever boxCollider is null.
            if (boxCollider != null)
            {
                // Example: a unit cube at scale 1 has extents.y 0.5, giving an offset of (0,
                // -0.505, 0). Dividing by lossyScale.y cancels the scaling that TransformPoint
                // applies later. With scale 2 and extents.y 1, the local offset is -0.5025, and
                // the world point still sits 1.005 below the pivot of an unrotated box centred on
                // its collider.
                if (boxSupportCheckOffset == Vector3.zero)
                    boxSupportCheckOffset = Vector3.down * ((boxCollider.bounds.extents.y + 0.005f) / box.transform.lossyScale.y);
                // The test slab covers 95% of the collider's width and depth and is 0.02 thick, so
                // only what lies directly under the box's footprint counts as support.
                if (boxSupportCheckHalfExtents == Vector3.zero)
                    boxSupportCheckHalfExtents = new Vector3(
                        boxCollider.bounds.extents.x * 0.95f,
                        0.01f,
                        boxCollider.bounds.extents.z * 0.95f
                    );
            }
            else if (boxSupportCheckOffset == Vector3.zero || boxSupportCheckHalfExtents == Vector3.zero)
            {
                Debug.LogWarning(
                    "[Mechanism] AVISO: Collider da Caixa não encontrado, e Box Support Check Offset/HalfExtents não foram definidos manualmente. A deteção de suporte da caixa pode não funcionar.",
                    this
                );
            }
        }

        if (boxResetPoint == null)
            Debug.LogWarning(
                "[Mechanism] AVISO: Transform de Reset da Caixa não atribuído. A caixa será resetada para a sua pose inicial na cena.",
                this
            );
        if (punchResetPoint == null)
            Debug.LogWarning(
                "[Mechanism] AVISO: Transform de Reset do Punch não atribuído. O punch será resetado para a sua pose inicial na cena.",
                this
            );
    }

    void Start()
    {
        // Returns null when no HTTPPostManager exists. Every post site checks for that, so
        // commands still run locally without one.
        httpPostManager = FindObjectOfType<HTTPPostManager>();
        if (httpPostManager == null && enviarPostsHttpControladoPelaUI)
        {
            Debug.LogWarning(
                "[Mechanism] AVISO: 'Enviar Posts HTTP Controlado Pela UI' está ativo, mas HTTPPostManager não foi encontrado na cena. Os posts não serão enviados.",
                this
            );
        }
        // The reset snaps the box and punch to their reset points when those are assigned, so it
        // overrides their scene placement from the first frame.
        ResetMechanismState();
    }

    // --- Métodos de Reset do Mecanismo ---
    public void ResetMechanismState()
    {
        Debug.Log("[Mechanism] Reset completo do estado do mecanismo iniciado.");
        // Coroutines are stopped first so a running loop cannot overwrite the zeroed velocities on
        // its next frame. Only the internal stop methods are used here, so a reset sends no HTTP
        // posts.
        StopAllMovementCoroutines();
        ResetBoxState();
        ResetPunchState();
    }

    void StopAllMovementCoroutines()
    {
        StopPunchInternal();
        StopConveyorInternal();
    }

    void ResetBoxState()
    {
        if (box == null)
            return;
        // An assigned reset point takes priority and is applied in world space.
        if (boxResetPoint != null)
        {
            box.transform.SetPositionAndRotation(boxResetPoint.position, boxResetPoint.rotation);
        }
        else
        {
            // Uses the same parent test as Awake, so the stored values are applied in the space
            // they were captured in as long as the box's parenting is unchanged.
            if (box.transform.parent != null)
            {
                box.transform.SetLocalPositionAndRotation(
                    initialBoxLocalPosition,
                    initialBoxLocalRotation
                );
            }
            else
            {
                box.transform.SetPositionAndRotation(
                    initialBoxLocalPosition,
                    initialBoxLocalRotation
                );
            }
        }
        if (boxRigidbody != null)
        {
            // The box is made non-kinematic so that the conveyor coroutine's velocity writes move
            // it through physics.
            if (boxRigidbody.isKinematic)
            {
                boxRigidbody.isKinematic = false;
            }
            // Both velocities are cleared so the box doesn't carry motion from before the
            // teleport.
            boxRigidbody.linearVelocity = Vector3.zero;
            boxRigidbody.angularVelocity = Vector3.zero;
        }
    }

    void ResetPunchState()
    {
        if (punch == null)
            return;
        if (punchResetPoint != null)
        {
            punch.transform.SetPositionAndRotation(punchResetPoint.position, punchResetPoint.rotation);
        }
        else
        {
            punch.transform.SetPositionAndRotation(initialPunchPosition, initialPunchRotation);
        }
        if (punchRigidbody != null)
        {
            // Only the velocities are cleared; the punch's kinematic flag is left as it is.
            punchRigidbody.linearVelocity = Vector3.zero;
            punchRigidbody.angularVelocity = Vector3.zero;
        }
    }

    // --- Métodos de Interface para Controlar o Movimento ---

    public void OnActuatorChange(string actuatorId, bool newValue)
    {
        // A true value always starts that part's motion, replacing whatever it was doing. A false
        // value stops the part only if it isn't moving in the opposite direction. Example: Q1_4
        // true then Q1_5 true leaves the punch rising. A later Q1_4 false is ignored because
        // punchMoveDirection is up, while Q1_5 false stops it.
        switch (actuatorId)
        {
            case "Q1_4":
                if (newValue)
                    InitiateMovePunchDown();
                else if (punchMoveDirection != Vector3.up) // Só para se não estiver subindo
                    StopPunch();
                break;
            case "Q1_5":
                if (newValue)
                    InitiateMovePunchUp();
                else if (punchMoveDirection != Vector3.down) // Só para se não estiver descendo
                    StopPunch();
                break;
            // The conveyor uses the same pairing, keyed on conveyorCommand, so Q1_6 false does not
            // stop a leftward run started by Q1_7.
            case "Q1_6":
                if (newValue)
                    InitiateMoveConveyorRight();
                else if (conveyorCommand != ConveyorCommandDirection.Left) // Só para se não estiver indo à esquerda
                    StopConveyor();
                break;
            case "Q1_7":
                if (newValue)
                    InitiateMoveConveyorLeft();
                else if (conveyorCommand != ConveyorCommandDirection.Right) // Só para se não estiver indo à direita
                    StopConveyor();
                break;
            // Unknown ids are only logged; no motion changes.
            default:
                Debug.LogWarning(
                    $"[Mechanism] ID de atuador desconhecido: '{actuatorId}'.",
                    this
                );
                break;
        }
    }

    public void OnSensorChange(string sensorId, bool newValue)
    {
        // Only updates the matching flag; no motion is started or stopped here.
        switch (sensorId)
        {
            case "I0_1":
                IsPunchDownSensorActive = newValue;
                break;
            case "I0_2":
                IsPunchUpSensorActive = newValue;
                break;
            case "I0_3":
                IsConveyorRightSensorActive = newValue;
                break;
            case "I0_4":
                IsConveyorLeftSensorActive = newValue;
                break;
            default:
                Debug.LogWarning(
                    $"[Mechanism] ID de sensor desconhecido: '{sensorId}'.",
                    this
                );
                break;
        }
    }

    // --- Punch Control ---
    void InitiateMovePunchDown()
    {
        // Without a Rigidbody the command is dropped before any post is sent.
        if (punchRigidbody == null)
        {
            Debug.LogError(
                "[Mechanism] ERRO: Rigidbody do Punch nulo ao tentar mover para baixo. O Punch precisa de um componente Rigidbody.",
                this
            );
            return;
        }
        // The post goes out before the local motion starts, even if the punch is already moving
        // down.
        if (enviarPostsHttpControladoPelaUI && httpPostManager != null)
        {
            httpPostManager.SendPostRequest("down");
        }
        StopPunchInternal();
        // StopPunchInternal must run before StartCoroutine because it nulls the handle. The new
        // loop only checks its condition after its first yield, and by then this assignment has
        // stored the new handle. A plain while loop would see null and exit at once.
        punchMovementCoroutine = StartCoroutine(RunPunchMovementCoroutine(Vector3.down));
    }

    void InitiateMovePunchUp()
    {
        if (punchRigidbody == null)
        {
            Debug.LogError(
                "[Mechanism] ERRO: Rigidbody do Punch nulo ao tentar mover para cima. O Punch precisa de um componente Rigidbody.",
                this
            );
            return;
        }
        if (enviarPostsHttpControladoPelaUI && httpPostManager != null)
        {
            httpPostManager.SendPostRequest("up");
        }
        StopPunchInternal();
        // Same order as the downward case: stop first, then start, so the new loop finds its own
        // handle.
        punchMovementCoroutine = StartCoroutine(RunPunchMovementCoroutine(Vector3.up));
    }

    public void StopPunch()
    {
        // The public stop always posts, even when nothing is moving.
        if (enviarPostsHttpControladoPelaUI && httpPostManager != null)
        {
            httpPostManager.SendPostRequest("stop_punch");
        }
        StopPunchInternal();
        // Without this, the last velocity written by the coroutine would stay on the body after
        // the loop ends.
        if (punchRigidbody != null)
        {
            punchRigidbody.linearVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// The direction is reset only when a coroutine was running; calling this while idle changes
    /// nothing.
    /// </summary>
    void StopPunchInternal() // Para a corrotina se estiver em execução
    {
        if (punchMovementCoroutine != null)
        {
            StopCoroutine(punchMovementCoroutine);
            punchMovementCoroutine = null;
            punchMoveDirection = Vector3.zero;
        }
    }

    // --- Conveyor Control ---
    void InitiateMoveConveyorLeft() // Desloca a caixa para a ESQUERDA
    {
        if (box == null || boxRigidbody == null)
        {
            Debug.LogError(
                "[Mechanism] ERRO: Caixa ou Rigidbody da Caixa nulos ao tentar mover conveyor para a esquerda.",
                this
            );
            return;
        }
        // The box must be non-kinematic for the coroutine's velocity writes to move it through
        // physics.
        if (boxRigidbody.isKinematic)
        {
            boxRigidbody.isKinematic = false;
        }
        if (enviarPostsHttpControladoPelaUI && httpPostManager != null)
        {
            httpPostManager.SendPostRequest("left");
        }
        StopConveyorInternal();
        // The direction is the box's own negative local X axis. It is sampled once when the
        // command arrives and stays fixed for the whole run, even if the box later rotates.
        conveyorMovementCoroutine = StartCoroutine(
            RunConveyorMovementCoroutine(-box.transform.right, ConveyorCommandDirection.Left)
        );
    }

    void InitiateMoveConveyorRight() // Desloca a caixa para a DIREITA
    {
        if (box == null || boxRigidbody == null)
        {
            Debug.LogError(
                "[Mechanism] ERRO: Caixa ou Rigidbody da Caixa nulos ao tentar mover conveyor para a direita.",
                this
            );
            return;
        }
        if (boxRigidbody.isKinematic)
        {
            boxRigidbody.isKinematic = false;
        }
        if (enviarPostsHttpControladoPelaUI && httpPostManager != null)
        {
            httpPostManager.SendPostRequest("right");
        }
        StopConveyorInternal();
        // Mirror of the left case, using the box's positive local X axis and the Right command.
        conveyorMovementCoroutine = StartCoroutine(
            RunConveyorMovementCoroutine(box.transform.right, ConveyorCommandDirection.Right)
        );
    }

    public void StopConveyor()
    {
        if (enviarPostsHttpControladoPelaUI && httpPostManager != null)
        {
            httpPostManager.SendPostRequest("stop_conveyor");
        }
        StopConveyorInternal();
        if (boxRigidbody != null)
        {
            // Only the horizontal velocity is cleared, and the vertical part is kept. Example: (1,
            // -0.3, 0) becomes (0, -0.3, 0).
            boxRigidbody.linearVelocity = new Vector3(0, boxRigidbody.linearVelocity.y, 0);
        }
    }

    void StopConveyorInternal() // Para a corrotina se estiver em execução
    {
        if (conveyorMovementCoroutine != null)
        {
            StopCoroutine(conveyorMovementCoroutine);
            conveyorMovementCoroutine = null;
            // Resetting to None lets a later false from either conveyor actuator pass the
            // opposite-direction test in OnActuatorChange.
            conveyorCommand = ConveyorCommandDirection.None;
        }
    }

    // --- Corrotinas de Movimento (Baseadas em Física) ---
    IEnumerator RunPunchMovementCoroutine(Vector3 worldDirection)
    {
        if (punchRigidbody == null)
        {
            StopPunchInternal();
            yield break;
        }

        // Set before the first yield, so it is already visible to OnActuatorChange when
        // StartCoroutine returns.
        punchMoveDirection = worldDirection;
        // Example: punchMoveSpeed 1 and Vector3.down give a velocity of (0, -1, 0).
        Vector3 targetVelocity = worldDirection.normalized * punchMoveSpeed;

        do
        {
            // The velocity is reasserted every frame, overriding whatever physics did in between.
            // There is no position limit here; only a stop call or a new command ends the motion.
            punchRigidbody.linearVelocity = targetVelocity;
            yield return null;
        } while (punchMovementCoroutine != null);
    }

    IEnumerator RunConveyorMovementCoroutine(
        Vector3 boxTargetDirectionWorld,
        ConveyorCommandDirection commandForTexture
    )
    {
        if (boxRigidbody == null)
        {
            StopConveyorInternal();
            yield break;
        }
        if (boxRigidbody.isKinematic)
        {
            boxRigidbody.isKinematic = false;
        }

        // Set before the first yield, like punchMoveDirection, so OnActuatorChange sees it
        // immediately.
        conveyorCommand = commandForTexture;
        Vector3 normalizedTargetDirection = boxTargetDirectionWorld.normalized;
        // The texture speed is the configured target speed, not the box's measured speed. It stays
        // fixed for the whole run, even while the box is not supported.
        float textureAnimationSpeed = conveyorTargetSpeed;

        do
        {
            // When the support test fails, the velocity is left untouched, so the box keeps
            // whatever motion physics gives it.
            if (CheckIfBoxIsSupportedByConveyor())
            {
                Vector3 resultantVelocity = normalizedTargetDirection * conveyorTargetSpeed;
                // Only x and z are replaced. y is kept so the conveyor does not override vertical
                // motion such as falling.
                boxRigidbody.linearVelocity = new Vector3(
                    resultantVelocity.x,
                    boxRigidbody.linearVelocity.y,
                    resultantVelocity.z
                );
            }

            // Scrolling is skipped while the renderer is disabled or off-screen. Reading .material
            // gives this renderer its own material instance.
            if (
                conveyorRenderer != null
                && conveyorRenderer.enabled
                && conveyorRenderer.isVisible
                && conveyorRenderer.material != null
                && conveyorRenderer.material.mainTexture != null
            )
            {
                UpdateConveyorTextureOffset(commandForTexture, textureAnimationSpeed);
            }

            yield return null;
        } while (conveyorMovementCoroutine != null);
    }

    // --- Deteção de Suporte e Animação da Textura do Conveyor ---
    bool CheckIfBoxIsSupportedByConveyor()
    {
        // No collider means no support, whatever the configured offset and extents.
        if (box == null || boxCollider == null)
            return false;

        // The offset is in local space, so it rotates and scales with the box. The half extents
        // pick up only the box's rotation.
        Vector3 worldCenter = box.transform.TransformPoint(boxSupportCheckOffset);
        Quaternion worldRotation = box.transform.rotation;
        // Trigger colliders are ignored and only layers in conveyorSurfaceLayerMask count, so an
        // empty mask always returns false.
        return Physics.CheckBox(
            worldCenter,
            boxSupportCheckHalfExtents,
            worldRotation,
            conveyorSurfaceLayerMask,
            QueryTriggerInteraction.Ignore
        );
    }

    void UpdateConveyorTextureOffset(
        ConveyorCommandDirection commandForTexture,
        float currentAppliedSpeed
    )
    {
        if (
            conveyorRenderer == null
            || conveyorRenderer.material == null
            || conveyorRenderer.material.mainTexture == null
        )
            return;

        Vector2 offset = conveyorRenderer.material.mainTextureOffset;
        // Example: speed 1 and factor 0.165 give 0.165 offset units per second, which is 0.0033
        // per frame at a deltaTime of 0.02.
        float deltaScrollAmount = currentAppliedSpeed * conveyorTextureScrollFactor;

        float scrollDirection = 0f;
        if (commandForTexture == ConveyorCommandDirection.Left)
            scrollDirection = -1f;
        else if (commandForTexture == ConveyorCommandDirection.Right)
            scrollDirection = 1f;

        // Only the V coordinate scrolls, with an inverted sign: Right lowers offset.y, Left raises
        // it, and None leaves it unchanged.
        offset.y += deltaScrollAmount * Time.deltaTime * (-scrollDirection);

        // The remainder keeps the offset within (-1, 1) so it doesn't grow without bound. C# %
        // keeps the sign of its operand, so negative offsets stay negative.
        offset.y %= 1f;
        conveyorRenderer.material.mainTextureOffset = offset;
    }

    void OnDrawGizmosSelected()
    {
        // boxCollider is a non-serialized cache set only in Awake, so the outline appears only
        // after Awake has run, in Play mode.
        if (
            box != null
            && boxCollider != null
            && boxSupportCheckHalfExtents != Vector3.zero
        )
        {
            Gizmos.color = Color.yellow;
            Vector3 worldCenter = box.transform.TransformPoint(boxSupportCheckOffset);
            Matrix4x4 originalMatrix = Gizmos.matrix;
            // Scale is one because CheckBox uses the half extents unscaled; the matrix supplies
            // only the position and rotation.
            Gizmos.matrix = Matrix4x4.TRS(
                worldCenter,
                box.transform.rotation,
                Vector3.one
            );
            // DrawWireCube takes the full size, hence the doubling.
            Gizmos.DrawWireCube(Vector3.zero, boxSupportCheckHalfExtents * 2f);
            // Restoring the matrix keeps it from affecting later gizmo drawing.
            Gizmos.matrix = originalMatrix;
        }
    }

    /// <summary>
    /// Records which way the conveyor is commanded. StopConveyorInternal resets it to None, and
    /// OnActuatorChange compares against it.
    /// </summary>
    private enum ConveyorCommandDirection
    {
        None,
        Left,
        Right,
    }

    // Helper para verificar se uma camada está dentro de uma LayerMask
    private bool IsLayerInMask(int layer, LayerMask layerMask)
    {
        // Example: layer 3 with mask value 8 gives 8 & 8 = 8, so the result is true.
        return (layerMask.value & (1 << layer)) > 0;
    }

    // Helper para converter LayerMask em string (para debug)
    private string LayerMaskToString(LayerMask layerMask)
    {
        string maskString = "";
        // Walks all 32 layer bits and joins the names of the set ones with ", ". An empty mask
        // yields "Nothing".
        for (int i = 0; i < 32; i++)
        {
            if ((1 << i & layerMask.value) != 0)
            {
                if (maskString != "")
                {
                    maskString += ", ";
                }
                maskString += LayerMask.LayerToName(i);
            }
        }
        return maskString == "" ? "Nothing" : maskString;
    }
}
