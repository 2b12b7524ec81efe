/*
 * A Lua-callable singleton that forwards every public call to one AudioPlayer component, whose
 * GameObject survives scene loads. The player is built lazily: reading Instance while _isRelease
 * is true creates it. Release destroys it and sets the flag again, so the next Instance read
 * rebuilds it. Because Release nulls audioPlayer, callers should go back through Instance after a
 * release before calling other methods.
 */
using XLua;


using UnityEngine;

[LuaCallCSharp]
public class AudioMgr
{
    private static bool _isRelease = true;
    private static AudioMgr _instance = null;

    private static AudioPlayer audioPlayer;

	public static AudioMgr Instance
    {
	    get
	    {
            // Checked before the null test so that a released player is rebuilt even though the
            // AudioMgr object itself is kept.
            if (_isRelease)
            {
                Init();
            }
	        if (_instance == null)
	        {
	            _instance = new AudioMgr();
	        }
	        return _instance;
	    }
	}

    private AudioMgr() { }

    static void Init()
    {
        // Init must run on the new component before any forwarding call, because it creates the
        // music node and the effect collections.
        audioPlayer = new GameObject("AudioPlayer").AddComponent<AudioPlayer>();
	    audioPlayer.Init();
        // Keeps the player's GameObject alive across scene loads until Release destroys it.
        GameObject.DontDestroyOnLoad(audioPlayer);
        _isRelease = false;
    }

    public void PlayMusic(string resPath, bool isLoop = true, float delayTime = 0)
    {
	    audioPlayer.PlayMusic(resPath, isLoop, delayTime);
	}

    public void PlayAcoustics(string resPath, bool isLoop = false, float delayTime = 0)
    {
        audioPlayer.PlayAcoustics(resPath, isLoop, delayTime);
    }

    public void SetMusciVolume(float volume)
    {
        audioPlayer.SetMusciVolume(volume);
    }

    public void SetAcousticsVolume(float volume)
    {
        audioPlayer.SetAcousticsVolume(volume);
    }

    public void StopMusic()
    {
        audioPlayer.StopMusic();
    }

    public void StopAllAcoustics()
    {
        audioPlayer.StopAllAcoustics();
    }

    public void StopAcoustics(string path)
    {
        audioPlayer.StopAcoustics(path);
    }

    public void PauseMusic()
    {
        audioPlayer.PauseMusic();
    }

    public void ResumeMusic()
    {
        audioPlayer.ResumeMusic();
    }

    public bool IsMusicPlaying()
    {
        return audioPlayer.IsMusicPlaying();
    }

    public string GetPlayingMusicPath()
    {
        return audioPlayer.GetPlayingMusicPath();
    }

    public void Release()
    {
        audioPlayer.ReleaseAll();
        GameObject.Destroy(audioPlayer.gameObject);
        audioPlayer = null;
        _isRelease = true;
    }
}
