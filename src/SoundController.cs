/*
 * Central audio player: it loads every clip under the Sound/SFX and Sound/OldSFX resources into a
 * name-keyed table and creates its own sources for fever loops, background music, one-shot effects
 * and two fading loops. All sources are muted together from the player's MusicOption. Background
 * music plays _musics in order from a random start, forever. Effect methods add a prefix to short
 * names before the lookup. Fading effects fade out before their end, and a non-Timer one then
 * fades the music back in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SoundController : MonoBehaviour {
    #region Declare Constant Value

    /// <summary>
    /// Number of numbered variants per effect family; a random 1..N picks the suffix, e.g. 3 gives
    /// "_01" to "_03".
    /// </summary>
    const int ComboSize = 4;
    const int FeverSize = 2;
    const int MatchSize = 3;
    const int SelectSize = 3;

    const float MusicVolume = 0.3f;
    #endregion

    #region Declare UI Connection

    public PlayerData _playerData;
    public GameObject _soundBtn;
    #endregion

    #region Declare Variables
    public AudioClip[] _musics;
    int musicIndex;

    int matchSize;

    /// <summary>
    /// Fade started for the Timer effect, kept so StopFadingSFX can cancel it.
    /// </summary>
    IEnumerator fadingCoroutine;
    #endregion

    #region Declare Sources


    AudioSource feverAudio;
    AudioSource musicAudio;
    AudioSource soundAudio;

    /// <summary>
    /// Index 0 plays every fading effect except Timer, index 1 is kept for Timer so the two can
    /// overlap.
    /// </summary>
    List<AudioSource> fadingAudio;

    Dictionary<string, AudioClip> sfx;
    #endregion

    #region Start Function
    void Awake()
    {
        sfx = new Dictionary<string, AudioClip>();
        AudioClip[] clips = Resources.LoadAll<AudioClip>("Sound/SFX");
        foreach (AudioClip clip in clips)
        {
            // Dictionary.Add throws on a duplicate, so a clip name found in both folders stops
            // Awake.
            sfx.Add(clip.name, clip);
        }

        clips = Resources.LoadAll<AudioClip>("Sound/OldSFX");
        foreach (AudioClip clip in clips)
        {
            sfx.Add(clip.name, clip);
        }

        feverAudio = gameObject.AddComponent<AudioSource>();
        feverAudio.loop = true;
        feverAudio.volume = 0.64f;
        musicAudio = gameObject.AddComponent<AudioSource>();
        // Integer Range excludes the maximum, so this is a valid index as long as _musics is not
        // empty.
        musicIndex = UnityEngine.Random.Range(0, _musics.Length);
        musicAudio.loop = true;
        musicAudio.volume = MusicVolume;
        soundAudio = gameObject.AddComponent<AudioSource>();

        fadingAudio = new List<AudioSource>();
        for (int i = 0; i < 2; i++)
        {
            AudioSource audio = gameObject.AddComponent<AudioSource>();
            audio.loop = true;
            fadingAudio.Add(audio);
        }
    }
    // Use this for initialization
    void Start () {
        UpdateSound();
        // Child 0 of the sound button is shown when sound is off (option 0).
        _soundBtn.transform.GetChild(0).gameObject.SetActive(_playerData.MusicOption == 0);
        StartCoroutine(playMusic());
    }
    #endregion

    #region Sound Management
    public void SetMusic()
    {
            // Flips MusicOption between 0 (muted) and 1 and saves it before the sources are
            // updated.
            _playerData.MusicOption = 1 - _playerData.MusicOption;
         _playerData.Save();
        _soundBtn.transform.GetChild(0).gameObject.SetActive(_playerData.MusicOption == 0);
        UpdateSound();
    }

    public void UpdateSound()
    {
        bool mute = _playerData.MusicOption == 0;
        feverAudio.mute = mute;
        musicAudio.mute = mute;
        soundAudio.mute = mute;
        for (int i = 0; i < fadingAudio.Count; i++)
        {
            fadingAudio[i].mute = mute;
        }
    }
    #endregion

    #region Play FeverSound
    public void PlayFever(bool play = true)
    {
        if (play)
        {
            int fever = UnityEngine.Random.Range(0, FeverSize) + 1;
            feverAudio.clip = sfx["7Q_SFX_Fever_0" + fever];
            feverAudio.Play();
            // While fever plays, the background music is muted; with sound off PauseMusic leaves
            // the global mute alone.
            PauseMusic(true);
        }
        else
        {
            feverAudio.Stop();
        }
    }
    #endregion

    #region Play Music
    #region PauseMusic
    public void PauseMusic(bool val)
    {
        // Only touches the mute flag when sound is on, so unpausing never unmutes music the player
        // switched off.
        if (_playerData.MusicOption == 1)
        {
            musicAudio.mute = val;
        }
    }
    #endregion

    #region PlayMusic
    private IEnumerator playMusic()
    {

        while (true)
        {
            // PlayOneShot plus a wait of the clip length advances the list track by track,
            // wrapping back to 0 after the last.
            musicAudio.PlayOneShot(_musics[musicIndex]);

            float musicLength = _musics[musicIndex].length;
            yield return new WaitForSeconds(musicLength);

            musicIndex++;

            if (musicIndex >= _musics.Length)
            {
                musicIndex = 0;
            }
        }
    }
    #endregion

    #region FadeMusic
    public IEnumerator FadeMusic(float start, float end, float fadeTime, float delay)
    {
        // Sets the start volume and unmutes before the delay, then ramps the volume in a separate
        // coroutine.
        musicAudio.volume = start;
        PauseMusic(false);
        yield return new WaitForSeconds(delay);
        StartCoroutine(FadeAudio(musicAudio, start, end, fadeTime));
    }
    #endregion
    #endregion

    #region PlaySFX
    public void PlaySelect()
    {
        // Range(0, 3) + 1 gives 1 to 3, e.g. "selection_02".
        int select = UnityEngine.Random.Range(0, SelectSize) + 1;
        PlaySFX("selection_0" + select);
    }

    public void PlayMatch(bool fever)
    {
        int match = UnityEngine.Random.Range(0, MatchSize) + 1;
        if (fever)
        {

            PlaySFX("Right_pair_fever_0" + match,1f, 1f);
        }
        else
        {
            PlaySFX("Right_pair_normal_0" + match, 1f, 1f);
        }
    }
    #region PlayDelaySFX
    public IEnumerator PlayDelaySFX(string name,float delay,float balance, float pitch = 1f)
    {
        yield return new WaitForSeconds(delay);
        PlaySFX(name, balance,pitch);
    }
    #endregion

    #region PlaySFX
    public void PlaySFX(string name, float balance = 1f, float pitch = 1f)
    {
        // Every name gets the 7Q_SFX_ prefix; a name with no loaded clip throws from the
        // dictionary lookup.
        name = "7Q_SFX_" + name;
        // Pitch is set on the shared source, so it stays for later one-shots until another PlaySFX
        // changes it.
        soundAudio.pitch = pitch;
        soundAudio.PlayOneShot(sfx[name],balance);
    }
    #endregion
    #endregion

    #region FadingSFX
    #region PlayFadingSFX
    public IEnumerator PlayFadingSFX(string name, float fadeTime, float time = 0f, float volume = 1f)
    {
        AudioSource audio;
        if (name == "Timer")
        {
            audio = fadingAudio[1];
        }
        else
        {
            audio = fadingAudio[0];
        }

        audio.clip = sfx["7Q_SFX_" + name];
        audio.volume = volume;
        audio.Play();
        // A time of zero or less means the whole clip length.
        if (time <= 0)
        {
            time = sfx["7Q_SFX_" + name].length;
        }

        // Starts the fade fadeTime before the end, e.g. time 5 and fadeTime 2 wait 3 seconds; a
        // fade longer than the time starts after one frame.
        if(time >= fadeTime)
        {
            yield return new WaitForSeconds(time - fadeTime);
        }
        else
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        if(name == "Timer")
        {
            fadingCoroutine = FadeAudio(audio, audio.volume, 0f, fadeTime);
            StartCoroutine(fadingCoroutine);
        }
        else
        {
            StartCoroutine(FadeAudio(audio, audio.volume, 0f, fadeTime));
            // Non-Timer fading effects bring the music back from silence to MusicVolume over 2
            // seconds after a 0.075 second delay.
            StartCoroutine(FadeMusic(0,MusicVolume,2f,0.075f));
        }

    }

    public void StopFadingSFX(string name)
    {
        // Stops only the Timer source whatever name is passed, and cancels its fade.
        fadingAudio[1].Stop();
        if (fadingCoroutine != null)
            StopCoroutine(fadingCoroutine);
    }

    private IEnumerator FadeAudio(AudioSource audio, float start, float end, float fadeTime)
    {
        float f = 0f;
        // f grows by deltaTime / fadeTime each frame and reaches 1 after about fadeTime seconds; a
        // fadeTime of 0 makes the step infinite, so Lerp lands on end in one frame.
        float step = 1 / fadeTime;
        while (f <= 1)
        {
            f += step * Time.deltaTime;
            audio.volume = Mathf.Lerp(start, end, f);
            yield return null;
        }
        // Fading to zero stops the looping source instead of leaving it playing silently.
        if (end <= 0)
        {
            audio.Stop();
        }
    }
    #endregion
    #endregion

    #region PlayUISFX
    public void PlayUISFX(string name)
    {
        // UI sounds use the 7Q_UI_ prefix and whatever pitch the shared source was last given.
        name = "7Q_UI_" + name;
        soundAudio.PlayOneShot(sfx[name]);
    }
    #endregion

    #region PlaySimpleSFX
    public void PlaySimpleSFX(string name)
    {
        name = "7Q_SFX_" + name;
        soundAudio.PlayOneShot(sfx[name]);
    }
    #endregion
}
