/*
 * Drives the rewarded-video panel: on enable it resets to the watch page, checks off rewards
 * already earned below PlayerData.VideoRewardIndex and listens for the ad manager's video-finished
 * event. When a video ends it switches to the reward page and animates the reward at the current
 * index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class VideoReward{

    public Animator checkuiAni;
    [Tooltip("shuffle, showpair, addtime, sungo")]
    public string reward = "shuffle";
    public int number = 1;
    public GameObject rewardIconObj;
}

public class VideoPanelUICtrl : MonoBehaviour {
    [SerializeField]
    AdMgr adMgr;
    [SerializeField]
    PlayerData playerData;

    [Header("UI")]
    [SerializeField]
    GameObject videoPic;
    [SerializeField]
    GameObject watchBtn;
    [SerializeField]
    GameObject closeBtn;
    [SerializeField]
    GameObject rewards;
    [SerializeField]
    Animator ringLightAni;

    public List<VideoReward> videoReward = new List<VideoReward>();

    void OnEnable()
    {
        videoPic.SetActive (true);
        watchBtn.SetActive (true);
        closeBtn.SetActive (true);
        rewards.SetActive (false);

        for (int i = 0; i < videoReward.Count; i++)
        {
            // Entries below VideoRewardIndex show as already checked, e.g. index 2 checks entries
            // 0 and 1.
            videoReward[i].checkuiAni.gameObject.SetActive(i < playerData.VideoRewardIndex);
            videoReward[i].rewardIconObj.SetActive(false);
        }

        adMgr.onVideoFinished.AddListener(OnVideoFinished);
    }

    void OnDisable()
    {
        // Removing the listener on disable stops a hidden panel from reacting to finished videos.
        adMgr.onVideoFinished.RemoveListener(OnVideoFinished);
    }

    public void OnVideoFinished()
    {
        ShowRewardPage(playerData.VideoRewardIndex);
    }

    public bool HasVideo()
    {
        // A video is offered only once the saved VideoTime has passed in UTC and an AdColony video
        // is loaded.
        return DateTime.Compare(DateTime.UtcNow, playerData.VideoTime) >= 0 && adMgr.IsVideoAvailable("AdColony");
    }

    public void ShowRewardPage(int i)
    {
        videoPic.SetActive(false);
        watchBtn.SetActive(false);
        closeBtn.SetActive(false);
        rewards.SetActive (true);

        ringLightAni.SetTrigger("rotate");
        // i must be within videoReward; the entry at that index is shown and animated as checked,
        // and the index itself is not advanced here.
        videoReward[i].rewardIconObj.SetActive(true);
        videoReward[i].checkuiAni.gameObject.SetActive(true);
        videoReward[i].checkuiAni.SetTrigger("checkday");
    }
}
