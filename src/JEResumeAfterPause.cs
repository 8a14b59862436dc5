/*
 * Ramps Time.timeScale back up over one unscaled second after a pause, through a single
 * scene-surviving instance that Resume creates on demand.
 */
using UnityEngine;

public class JEResumeAfterPause : MonoBehaviour {
    bool isResuming = false;
    public static JEResumeAfterPause pauseResume = null;
    public static void Resume(bool status) {
        if (pauseResume == null) {
            pauseResume = new GameObject().AddComponent<JEResumeAfterPause>();
            pauseResume.name = "_timeresume";
        }
        // The ramp restarts only when the status changes, so repeated Resume(true) calls keep
        // their progress.
        if (pauseResume.isResuming != status) {
            pauseResume.elapsed = 0f;
        }
        pauseResume.isResuming = status;
    }
    void Awake() {
        if (pauseResume == null || pauseResume == this) {
            pauseResume = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
        } else
            Destroy(this.gameObject);
    }
    float elapsed =0f;
    float resumeTime = 1f;
    void Update() {
        if (!isResuming)
            return;
        if (elapsed < resumeTime) {
            elapsed += Time.unscaledDeltaTime;
            // Only ever raises timeScale: e.g. 0.25 s in, it becomes at least 0.25; once elapsed
            // reaches resumeTime it is no longer touched.
            Time.timeScale = Mathf.Max(Mathf.Min((elapsed / resumeTime), 1f), Time.timeScale);
            isResuming = true;

        }

    }
}
