/*
 * Shows a Unity Ads rewarded video and reports through a bool callback whether the reward was
 * earned. It passes true only when playback finished, and false when no ad is ready or the video
 * was skipped or failed.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;

public class VideoAdsMediation : Singleton<VideoAdsMediation> {
    System.Action<bool> completed;
    bool isReadyVungle;

    void Awake() {
    }

    void OnVideoFinished(bool ad_was_shown) {
        Debug.Log("On Video Finished");
    }

    void OnV4VCResult(bool success, string name, int amount) {
        // Restores normal game speed before reporting; on success it invokes the stored callback
        // once and clears it.
        Time.timeScale = 1.0f;

        if(success) {
            Debug.Log("V4VC SUCCESS: name = " + name + ", amount = " + amount);
            completed(true);
            completed = null;
        }
        else {
            Debug.LogWarning("V4VC FAILED!");
        }
    }

    public void Play(System.Action<bool> completed) {
        this.completed = completed;

        if(Advertisement.IsReady("rewardedVideo")) {
            Debug.Log("Play Unity Ad");

            var options = new ShowOptions();
            options.resultCallback = (showResult) => {
                if(showResult == ShowResult.Finished) {
                    // Inside this lambda, completed is the captured parameter, so clearing it
                    // leaves the field set.
                    completed(true);
                    completed = null;
                }
                else {
                    completed(false);
                }
            };

            Advertisement.Show("rewardedVideo", options);
        }
        else {
            completed(false); 
        }
    }

    void OnApplicationPause(bool pauseStatus) {
    }
}
