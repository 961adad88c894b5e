/*
 * Plays looping music on one AudioSource created in Awake and sound effects on one AudioSource per
 * effect name, which is loaded from Resources on first use and kept for reuse. Music volume is
 * only changed through setFade: playBGM resets it to zero and fades up, and stopBGM fades down.
 * setFade records a start volume, a target, a duration and a start time, and Update moves the
 * volume toward the target each frame, stopping the source at zero. Awake must run before playBGM
 * or stopBGM, since both read the channel's source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lib.Sound
{
    /// <summary>
    /// 再生チャンネル (ID は鳴らしている音の名前)
    /// </summary>
    public class SoundChannel
    {
        public string ID;
        public AudioSource source;
    }

    /// <summary>
    /// BGM と SE の再生 (Resources/sound/bgm, sound/se)
    /// </summary>
    public class SoundController : MonoBehaviour
    {
        public static bool BGMMuted;
        public static bool SEMuted;
        /// <summary>
        /// Static and replaced in each Awake, so every controller's playBGM, setFade and Update act
        /// on the source of the controller that woke last.
        /// </summary>
        public static SoundChannel _bgmch;

        private Dictionary<string, AudioSource> seChannels = new Dictionary<string, AudioSource>();

        // BGM のフェード
        private float fadeStart;
        private float fadeTime;
        private float fadeFrom;
        private float fadeTo;

        void Awake()
        {
            _bgmch = new SoundChannel();
            _bgmch.source = gameObject.AddComponent<AudioSource>();
            _bgmch.source.loop = true;
        }

        /// <summary>
        /// BGM を鳴らす。fade 秒でフェードイン
        /// </summary>
        public void playBGM(string id, float fade = 0)
        {
            AudioSource source = _bgmch.source;
            _bgmch.ID = id;
            source.clip = Resources.Load("sound/bgm/" + id) as AudioClip;
            source.volume = 0;
            // When muted, the clip is still set and the fade still runs, but the source is not
            // started.
            if (!BGMMuted)
            {
                source.Play();
            }
            // With fade 0 the volume jumps to 1 inside this call; with fade 2 it is 0.5 one second
            // later.
            setFade(1, fade, 0);
        }

        /// <summary>
        /// BGM を delay 秒後から fade 秒で止める
        /// </summary>
        public void stopBGM(float fade = 0, float delay = 0)
        {
            setFade(0, fade, delay);
        }

        /// <summary>
        /// SE を鳴らす。delay 秒後に、loop が 0 でなければ繰り返す
        /// </summary>
        public void playSE(string id, float pitch = 1, float delay = 0, int loop = 0)
        {
            if (SEMuted)
            {
                return;
            }
            AudioSource source;
            // One source per id, so replaying an effect reuses its source instead of adding
            // another.
            if (!seChannels.TryGetValue(id, out source))
            {
                source = gameObject.AddComponent<AudioSource>();
                source.clip = Resources.Load("sound/se/" + id) as AudioClip;
                seChannels[id] = source;
            }
            source.pitch = pitch;
            source.loop = loop != 0;
            source.PlayDelayed(delay);
        }

        public void stopSE(string id)
        {
            AudioSource source;
            if (seChannels.TryGetValue(id, out source))
            {
                source.Stop();
            }
        }

        private void setFade(float volume, float time, float delay)
        {
            // Taken from the current volume, so a stop during a fade-in continues down from
            // wherever the volume is.
            fadeFrom = _bgmch.source.volume;
            fadeTo = volume;
            fadeTime = time;
            fadeStart = Time.time + delay;
            // Applies the first step at once, so a zero-length fade with no delay takes effect
            // before the next frame.
            Update();
        }

        void Update()
        {
            AudioSource source = _bgmch.source;
            // Waits until a delayed fade's start time, and idles once the volume equals the
            // target.
            if (Time.time < fadeStart || source.volume == fadeTo)
            {
                return;
            }
            // From 0 to 1 over 2 seconds, 0.5 seconds in gives t = 0.25 and volume 0.25.
            float t = fadeTime > 0 ? Mathf.Clamp01((Time.time - fadeStart) / fadeTime) : 1;
            source.volume = fadeFrom + (fadeTo - fadeFrom) * t;
            // Only a finished fade to zero stops the source, so a later playBGM has to start it
            // again.
            if (source.volume == 0 && fadeTo == 0)
            {
                source.Stop();
            }
        }
    }
}
