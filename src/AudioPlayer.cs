/*
 * A MonoBehaviour that plays one music track on a dedicated child object and any number of sound
 * effects on pooled child objects. Effect objects move between two collections: PlayAcoustics puts
 * them in playingAcousticsList, and Update or the stop methods return finished or stopped ones to
 * acousticsQueue for reuse. Init must run first, since it creates the music node and both
 * collections. ReleaseAll destroys the children and nulls the collections. Stored volumes are
 * applied whenever a clip starts and to sources that are already playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioPlayer : MonoBehaviour
{
	protected float _musicVolume;
	protected float _acousticsVolume;


	protected GameObject musicPlayer;
	protected Queue<GameObject> acousticsQueue;
	protected List<GameObject> playingAcousticsList;

	public void Init()
	{
		musicPlayer = new GameObject("AudioNode");
		musicPlayer.transform.SetParent(transform);

		acousticsQueue = new Queue<GameObject>();
		playingAcousticsList = new List<GameObject>();
    }

    void Update()
    {
        // Walks backwards so RemoveAt does not shift unvisited indices. A looping effect never
        // stops playing by itself, so it stays in the list until stopped explicitly.
        if (playingAcousticsList.Count > 0)
        {
            for (int i = playingAcousticsList.Count - 1; i >= 0; i--)
            {
                GameObject go = playingAcousticsList[i];
                if (!go.GetComponent<AudioSource>().isPlaying)
                {
                    playingAcousticsList.RemoveAt(i);
                    acousticsQueue.Enqueue(go);
                }
            }
        }
    }

    public void SetMusciVolume(float volume)
    {
        _musicVolume = volume;
        // A source that is not playing is left alone; the stored value is applied at the next
        // PlayMusic.
        AudioSource aus = API.AddOrGetComponent<AudioSource>(musicPlayer);
        if (aus.isPlaying)
        {
            aus.volume = _musicVolume;
        }
    }
    public void SetAcousticsVolume(float volume)
    {
        _acousticsVolume = volume;
        // A volume of 0 stops every effect instead of muting. Because the stored value stays 0,
        // later effects also start at volume 0.
        if (_acousticsVolume != 0)
        {
            if (playingAcousticsList.Count > 0)
            {
                for (int i = 0; i < playingAcousticsList.Count; i++)
                {
                    AudioSource aus = API.AddOrGetComponent<AudioSource>(playingAcousticsList[i]);
                    if (aus.isPlaying)
                    {
                        aus.volume = _acousticsVolume;
                    }
                }
            }
        }
        else
        {
            StopAllAcoustics();
    }
    }

    public void PlayMusic(string resPath, bool isLoop = true, float delayTime = 0)
    {
		AudioClip clip = ResourceMgr.Instance.LoadAudioClip(resPath);
        if (clip == null)
            return;
		// The node is renamed to resPath so that GetPlayingMusicPath can read the path back from
		// the name.
		musicPlayer.name = resPath;
        AudioSource aus = API.AddOrGetComponent<AudioSource>(musicPlayer);
        aus.clip = clip;
		aus.volume = _musicVolume;
		aus.loop = isLoop;
		aus.PlayDelayed(delayTime);
	}

    public void PlayAcoustics(string resPath, bool isLoop = false, float delayTime = 0)
    {
		AudioClip clip = ResourceMgr.Instance.LoadAudioClip(resPath);
        if (clip == null)
            return;

	    // A finished or stopped node is reused from the queue; a new child is created only when
	    // the queue is empty.
	    GameObject acoustics = null;
        if (acousticsQueue.Count > 0)
        {
            acoustics = acousticsQueue.Dequeue();
        }
        else
        {
            acoustics = new GameObject("AudioNode");
            acoustics.transform.SetParent(transform);
        }
		// StopAcoustics matches effects by this name.
		acoustics.name = resPath;
        AudioSource aus = API.AddOrGetComponent<AudioSource>(acoustics);
        aus.clip = clip;
		aus.volume = _acousticsVolume;
		aus.loop = isLoop;
		aus.PlayDelayed(delayTime);
		playingAcousticsList.Add(acoustics);
	}

    public void StopMusic()
    {
        AudioSource aus = API.AddOrGetComponent<AudioSource>(musicPlayer);
        aus.Stop();
	}

    public void StopAllAcoustics()
    {
        for (int i = playingAcousticsList.Count - 1; i >= 0; i--)
        {
            GameObject go = playingAcousticsList[i];
            go.GetComponent<AudioSource>().Stop();
            playingAcousticsList.RemoveAt(i);
            acousticsQueue.Enqueue(go);
        }
    }

    public void StopAll()
    {
        StopMusic();
        StopAllAcoustics();
    }

    public void ReleaseAll()
    {
        // Stopping first moves every playing effect into the queue, so the loop below destroys all
        // effect nodes.
        StopAll();

        playingAcousticsList.Clear();
        playingAcousticsList = null;

        GameObject.Destroy(musicPlayer);

        while (acousticsQueue.Count > 0)
        {
            GameObject go = acousticsQueue.Dequeue();
            // Unity's equality reports already destroyed objects as null, so those are skipped.
            if (go != null)
            GameObject.Destroy(go);
        }
        acousticsQueue.Clear();
        acousticsQueue = null;
    }

	/// <summary>
	/// Stops every playing effect whose node name equals respath, so several instances of the same
	/// clip stop together.
	/// </summary>
	public void StopAcoustics(string respath)
	{
		for (int i = playingAcousticsList.Count - 1; i >= 0; i--)
		{
			GameObject go = playingAcousticsList[i];
			if (go.name == respath)
			{
				go.GetComponent<AudioSource>().Stop();
				playingAcousticsList.RemoveAt(i);
				acousticsQueue.Enqueue(go);
			}
		}
	}

	public void PauseMusic()
	{
		AudioSource aus  = API.AddOrGetComponent<AudioSource>(musicPlayer);
        aus.Pause();
    }

    public void ResumeMusic()
    {
        AudioSource aus = API.AddOrGetComponent<AudioSource>(musicPlayer);
        aus.UnPause();
    }

    public bool IsMusicPlaying()
    {
        // Also true when the music node has been destroyed, because Unity objects compare equal to
        // null after Destroy.
        if (musicPlayer == null)
        {
            return false;
        }
        AudioSource aus = API.AddOrGetComponent<AudioSource>(musicPlayer);
        if (aus.isPlaying)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public string GetPlayingMusicPath()
    {
        if (musicPlayer == null)
        {
            return "";
        }
        AudioSource aus = API.AddOrGetComponent<AudioSource>(musicPlayer);
        if (aus.isPlaying)
        {
            return musicPlayer.name;
        }
        else
        {
            return "";
        }
    }
}
