/*
 * Plays background music and sound effects from fixed pools of AudioSource components that Awake
 * creates once, with sizes taken from the inspector settings. Music uses one pool whose slots
 * record which clip id and base volume they hold, so music can be stopped by id and rescaled
 * later. Effects use two round-robin pools: one non-spatial, and one with 3D sources placed in the
 * world. Play methods return a slot index that the stop and reposition methods take back. Awake
 * must run before any play or stop call, since it builds every array these methods index.
 */
using UnityEngine;
namespace AlroZo
{
    public class SoundManager : MonoBehaviour
    {
        // Singleton
        public static SoundManager ST;

        // Settings
        public int maxSimultaneousBGM;
        public int maxSimultaneousSFX;
        public int maxPositionalSFX;
        public AudioClip[] listBGM;
        public AudioClip[] listSFX;
        public int sfxClick;
        public int sfxError;
        public int sfxGrant;

        // Private fields
        AudioSource[] staticSources;
        AudioSource[] positionalSources;
        AudioSource[] bgmSources;
        /// <summary>
        /// Holds -1 for a free slot; otherwise the index into listBGM of the clip playing there.
        /// </summary>
        int[] bgmCurrentPlaying;
        /// <summary>
        /// Base volume passed to PlayBGM, kept without the volumeBGM factor so UpdateVolume can
        /// apply a new factor.
        /// </summary>
        float[] bgmVolume;
        /// <summary>
        /// Next pool slot to hand out; it wraps to 0 when it reaches the pool size.
        /// </summary>
        int currentStatic = 0;
        int currentPositional = 0;

        [Range(0f, 1f)]
        public float volumeSFX = 1f;
        [Range(0f, 1f)]
        public float volumeBGM = 1f;

        // BGM Methods
        public void PlayBGM(int id, float volume = 1f)
        {
            // Takes the first free slot; if every slot is busy, the call does nothing.
            for (int i = 0, l = maxSimultaneousBGM; i < l; i++)
            {
                if (bgmCurrentPlaying[i] == -1)
                {
                    AudioSource s = bgmSources[i];
                    s.clip = listBGM[id];
                    s.volume = volume * volumeBGM;
                    s.Play();

                    bgmCurrentPlaying[i] = id;
                    bgmVolume[i] = volume;

                    break;
                }
            }
        }

        public int PlaySound(int id, float volume = 1f, float pitch = 1f)
        {
            // Hands out slots in turn and reuses the oldest one, cutting off its clip; with
            // maxSimultaneousSFX 3, calls return 0, 1, 2, 0.
            int result = currentStatic++;
            AudioSource s = staticSources[result];
            if (currentStatic >= maxSimultaneousSFX) currentStatic = 0;

            s.clip = listSFX[id];
            s.volume = volume * volumeSFX;
            s.pitch = pitch;
            s.Play();

            // Returns the slot index for StopSound. After the pool wraps, that index may belong to
            // a later sound.
            return result;
        }

        public int PlaySoundPos(int id, Vector2 position, float volume = 1f, float pitch = 1f)
        {
            int result = currentPositional++;
            AudioSource s = positionalSources[result];
            if (currentPositional >= maxPositionalSFX) currentPositional = 0;

            s.clip = listSFX[id];
            // The Vector2 becomes a position with z at 0.
            s.transform.position = position;
            s.volume = volume * volumeSFX;
            s.pitch = pitch;
            s.Play();

            return result;
        }

        /// <summary>
        /// The id is the slot returned by PlaySoundPos, not a clip id.
        /// </summary>
        public void RepositionSound(int id, Vector2 position)
        {
            positionalSources[id].transform.position = position;
        }

        public void StopBGM(int id)
        {
            for (int i = 0, l = maxSimultaneousBGM; i < l; i++)
            {
                // Stops only the first slot holding this clip, so a clip started twice needs two
                // calls.
                if (bgmCurrentPlaying[i] == id)
                {
                    bgmSources[i].Stop();

                    bgmCurrentPlaying[i] = -1;
                    bgmVolume[i] = 0f;

                    break;
                }
            }
        }

        public void StopSound(int i)
        {
            staticSources[i].Stop();
        }

        public void StopSoundPos(int i)
        {
            positionalSources[i].Stop();
        }

        public void StopAllBGM()
        {
            for (int i = 0, l = maxSimultaneousBGM; i < l; i++)
            {
                bgmSources[i].Stop();

                bgmCurrentPlaying[i] = -1;
                bgmVolume[i] = 0f;
            }
        }

        public void PauseAllBGM()
        {
            for (int i = 0, l = maxSimultaneousBGM; i < l; i++)
            {
                // Only playing sources are paused; ResumeAllBGM unpauses every slot.
                if (bgmSources[i].isPlaying)
                {
                    bgmSources[i].Pause();
                }
            }
        }

        public void ResumeAllBGM()
        {
            for (int i = 0, l = maxSimultaneousBGM; i < l; i++)
            {
                bgmSources[i].UnPause();
            }
        }

        public void StopAllSFX()
        {
            for (int i = 0, l = maxSimultaneousSFX; i < l; i++)
            {
                staticSources[i].Stop();
            }

            for (int i = 0, l = maxPositionalSFX; i < l; i++)
            {
                positionalSources[i].Stop();
            }
        }

        public void UpdateVolume()
        {
            // BGM
            float newVolume = 1f;

            volumeBGM = newVolume;

            for (int i = 0, l = maxSimultaneousBGM; i < l; i++)
            {
                // Music volume is rebuilt from the stored base volume times the new factor.
                bgmSources[i].volume = bgmVolume[i] * newVolume;
            }

            newVolume = 1f;

            // SFX
            float fix = volumeSFX > 0f ? newVolume / volumeSFX : 1f;
            volumeSFX = newVolume;

            // Static
            for (int i = 0, l = maxSimultaneousSFX; i < l; i++)
            {
                staticSources[i].volume *= fix;
            }

            // Positional
            for (int i = 0, l = maxPositionalSFX; i < l; i++)
            {
                positionalSources[i].volume *= fix;
            }
        }

        // Creates desired amount of sources for sounds
        void Awake()
        {
            ST = this;

            // BGM
            bgmSources = new AudioSource[maxSimultaneousBGM];
            bgmCurrentPlaying = new int[maxSimultaneousBGM];
            bgmVolume = new float[maxSimultaneousBGM];

            for (int i = 0; i < maxSimultaneousBGM; i++)
            {
                AudioSource s = gameObject.AddComponent<AudioSource>();
                s.playOnAwake = false;
                // Music loops until StopBGM or StopAllBGM is called; the effect sources do not
                // loop.
                s.loop = true;
                s.spatialBlend = 0;

                bgmSources[i] = s;
                bgmCurrentPlaying[i] = -1;
                bgmVolume[i] = 0;
            }

            // Static SFX
            staticSources = new AudioSource[maxSimultaneousSFX];

            for (int i = 0; i < maxSimultaneousSFX; i++)
            {
                AudioSource s = gameObject.AddComponent<AudioSource>();
                s.playOnAwake = false;
                s.spatialBlend = 0;

                staticSources[i] = s;
            }

            // Positional SFX
            positionalSources = new AudioSource[maxPositionalSFX];

            for (int i = 0; i < maxPositionalSFX; i++)
            {
                // Each positional source gets its own child object so it can be moved on its own.
                GameObject g = new GameObject();
                g.transform.SetParent(transform);

                AudioSource s = g.AddComponent<AudioSource>();
                s.playOnAwake = false;
                // Fully 3D with Doppler off. Loudness falls off between 3 and 50 units from the
                // listener.
                s.spatialBlend = 1;
                s.dopplerLevel = 0;
                s.minDistance = 3f;
                s.maxDistance = 50f;

                positionalSources[i] = s;
            }
        }
    }
}
