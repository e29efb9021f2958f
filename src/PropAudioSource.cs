/*
 * Fades its AudioSource to silence when mute is set or the game-over screen appears. It fades back
 * to the volume read in Awake when mute is cleared, and each enable restores that volume at once.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PropAudioSource : MonoBehaviour {
    const float MUTE_DURATION = 0.5f;
    AudioSource audioSource;
    float startVolume;
    public bool mute;
    /// <summary>
    /// Last mute value acted on; a change to mute starts a fade.
    /// </summary>
    private bool _mute;
    bool isUpdating;

    void Awake () {
        this.audioSource = GetComponent<AudioSource>();
        this.startVolume = this.audioSource.volume;
    }

    void OnEnable () {
        if (this.audioSource != null) {
            this.audioSource.volume = this.startVolume;
            this._mute = false;
            this.mute = false;
        }
        GameOverScreen.onDisplayed += this.onGameOver;
    }
    void OnDisable () {
        GameOverScreen.onDisplayed -= this.onGameOver;
    }

    void onGameOver() {
        this.mute = true;
    }
    void Update () {
        if (mute != this._mute) {
            this._mute = mute;
            this.isUpdating = true;
        }
        if (!this.isUpdating) {
            return;
        }
        float target = (this._mute == true) ? 0 : this.startVolume;
        // Unscaled time keeps the fade running while the game is paused or slowed. A full fade
        // from volume 1 takes 0.5 seconds, and from 0.5 it takes 0.25.
        this.audioSource.volume = Mathf.MoveTowards(this.audioSource.volume, target, Time.unscaledDeltaTime / MUTE_DURATION);
        // Updating stops only once the volume reaches the target exactly, which MoveTowards
        // guarantees.
        this.isUpdating = this.audioSource.volume != target;
    }
}
