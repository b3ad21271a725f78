using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Music and sound effects. The clips of a scene are loaded from Resources/Sounds/<scene>; each sound plays on
// its own audio source of the manager, the music on one more. The players' sound and music switches
// are kept in PlayerPrefs.
public class SoundManager : Singleton<SoundManager>
{
    private const string SOUND_ON_KEY = "SOUND_ON";
    private const string MUSIC_ON_KEY = "MUSIC_ON";
    private const string SOUNDS_FOLDER = "Sounds/";

    private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioSource> soundSources = new Dictionary<string, AudioSource>();
    private AudioSource musicSource;
    private Coroutine musicFade;

    public bool SoundOn
    {
        get { return PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(SOUND_ON_KEY, value ? 1 : 0);
            PlayerPrefs.Save();

            if (!value)
            {
                foreach (AudioSource source in soundSources.Values)
                {
                    source.Stop();
                }
            }
        }
    }

    public bool MusicOn
    {
        get { return PlayerPrefs.GetInt(MUSIC_ON_KEY, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(MUSIC_ON_KEY, value ? 1 : 0);
            PlayerPrefs.Save();

            if (musicSource != null)
            {
                musicSource.mute = !value;
            }
        }
    }

    public void LoadSounds(string sceneName)
    {
        foreach (AudioClip clip in Resources.LoadAll<AudioClip>(SOUNDS_FOLDER + sceneName))
        {
            clips[clip.name] = clip;
        }
    }

    public AudioSource PlaySound(string soundName, bool loop = false)
    {
        if (!SoundOn)
        {
            return null;
        }

        AudioSource source;
        if (!soundSources.TryGetValue(soundName, out source))
        {
            source = gameObject.AddComponent<AudioSource>();
            soundSources.Add(soundName, source);
        }

        source.clip = GetClip(soundName);
        source.loop = loop;
        source.Play();
        return source;
    }

    public void StopSound(string soundName)
    {
        AudioSource source;
        if (soundSources.TryGetValue(soundName, out source))
        {
            source.Stop();
        }
    }

    // The music plays (muted while the music is switched off) and fades in over fadeInTime seconds
    public void PlayMusic(string musicName, bool loop, float fadeInTime = 0f)
    {
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }
        StopMusicFade();

        musicSource.clip = GetClip(musicName);
        musicSource.loop = loop;
        musicSource.mute = !MusicOn;
        musicSource.volume = fadeInTime > 0f ? 0f : 1f;
        musicSource.Play();

        if (fadeInTime > 0f)
        {
            musicFade = StartCoroutine(FadeMusic(1f, fadeInTime, null));
        }
    }

    public void StopAllMusics(float fadeOutTime, Action onStopped)
    {
        StopMusicFade();

        if (musicSource == null || !musicSource.isPlaying || fadeOutTime <= 0f)
        {
            if (musicSource != null)
            {
                musicSource.Stop();
            }
            if (onStopped != null)
            {
                onStopped();
            }
            return;
        }

        musicFade = StartCoroutine(FadeMusic(0f, fadeOutTime, () =>
        {
            musicSource.Stop();
            if (onStopped != null)
            {
                onStopped();
            }
        }));
    }

    private AudioClip GetClip(string clipName)
    {
        AudioClip clip;
        clips.TryGetValue(clipName, out clip);
        return clip;
    }

    private void StopMusicFade()
    {
        if (musicFade != null)
        {
            StopCoroutine(musicFade);
            musicFade = null;
        }
    }

    private IEnumerator FadeMusic(float targetVolume, float duration, Action onFaded)
    {
        float startVolume = musicSource.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            musicSource.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / duration);
            yield return null;
        }

        musicFade = null;
        if (onFaded != null)
        {
            onFaded();
        }
    }
}
