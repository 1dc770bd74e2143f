// Stand-in for Unity (not Unity): a timeline that only counts time while it plays.
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour
    {
        [NonSerialized] bool playing;
        [NonSerialized] double time;
        public double duration;
        public event Action<PlayableDirector> stopped;

        public void Play() => playing = true;

        public void Stop()
        {
            playing = false;
            time = 0;
            stopped?.Invoke(this);
        }

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}
