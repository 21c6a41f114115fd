/*
 * Applies a frame-rate cap, and optionally turns VSync off, for the whole application. This
 * happens in Awake, again whenever the values are edited in the Inspector during Play mode, and
 * whenever SetTargetFPS is called.
 */
using UnityEngine;

public class FPSLimiter : MonoBehaviour
{
    [Header("FPS Limit Settings")]
    [Tooltip("The target frame rate for the application. Set to -1 for unlimited (platform default).")]
    [SerializeField]
    private int targetFPS = 60;

    [Tooltip(
        "Should VSync be disabled when limiting FPS? Disabling VSync (count = 0) is often recommended when using targetFrameRate for more precise control, but can cause screen tearing if the limit is different from the monitor's refresh rate."
    )]
    [SerializeField]
    private bool disableVSync = true;

    private void Awake()
    {
        ApplyFPSLimit();
    }

    private void OnValidate()
    {
        if (Application.isPlaying)
        {
            ApplyFPSLimit();
        }
    }

    private void ApplyFPSLimit()
    {
        if (disableVSync)
        {
            QualitySettings.vSyncCount = 0;
        }
        Application.targetFrameRate = targetFPS;
    }

    public void SetTargetFPS(int newTargetFPS, bool newEnableVSyncOption)
    {
        targetFPS = newTargetFPS;
        // The flag is stored inverted. Passing true turns VSync back on at one sync per frame, and
        // ApplyFPSLimit then skips setting vSyncCount to zero.
        disableVSync = !newEnableVSyncOption;

        if (newEnableVSyncOption)
        {
            QualitySettings.vSyncCount = 1;
        }
        ApplyFPSLimit();
    }
}
