// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// Clips hold samples and sources play them in scaled time; no sound reaches a device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }

    public class AudioClip : Object
    {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }

        internal float Sample(int index, int channel) => index >= 0 && index < samples ? data[index * channels + Math.Min(channel, channels - 1)] : 0f;
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> playing = new List<AudioSource>();
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] AudioRolloffMode m_RolloffMode;
        [SerializeField] float m_MinDistance = 1f;
        [SerializeField] float m_MaxDistance = 500f;
        float position;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }
        public AudioRolloffMode rolloffMode { get => m_RolloffMode; set => m_RolloffMode = value; }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = value; }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = value; }
        public bool isPlaying => playing.Contains(this);

        public float time
        {
            get => position;
            set => position = Math.Max(0f, value);
        }

        public void Play()
        {
            position = 0f;
            if (m_Clip != null && !playing.Contains(this)) playing.Add(this);
        }

        public void Stop() => playing.Remove(this);

        /// <summary>
        /// Plays a clip over whatever plays already; it leaves clip, time and isPlaying as they are.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        /// <summary>
        /// The samples heard up to the current position, at the output rate; zeros when silent.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            bool audible = isPlaying && isActiveAndEnabled;
            for (int i = 0; i < samples.Length; i++)
            {
                double t = position - (double)(samples.Length - i) / AudioSettings.outputSampleRate;
                samples[i] = audible ? m_Clip.Sample((int)Math.Floor(t * m_Clip.frequency), channel) : 0f;
            }
        }

        /// <summary>
        /// The magnitude spectrum of the last output samples under the window: samples.Length bins
        /// from 0 to half the output rate.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            var output = new float[samples.Length * 2];
            GetOutputData(output, channel);
            double[] values = output.Select(v => (double)v).ToArray();
            FftSharp.IWindow w = window switch
            {
                FFTWindow.Rectangular => new FftSharp.Windows.Rectangular(),
                FFTWindow.Triangle => new FftSharp.Windows.Bartlett(),
                FFTWindow.Hamming => new FftSharp.Windows.Hamming(),
                FFTWindow.Hanning => new FftSharp.Windows.Hanning(),
                _ => new FftSharp.Windows.Blackman(),
            };
            w.ApplyInPlace(values, false);
            double[] magnitude = FftSharp.FFT.Magnitude(FftSharp.FFT.Forward(values), true);
            for (int i = 0; i < samples.Length; i++) samples[i] = (float)magnitude[i];
        }

        /// <summary>
        /// Advances every playing source; a source stops at its clip's end.
        /// </summary>
        internal static void Tick(float dt)
        {
            foreach (AudioSource s in playing.ToList())
            {
                if (s.destroyed || s.m_Clip == null) playing.Remove(s);
                else if (s.isActiveAndEnabled && (s.position += dt) >= s.m_Clip.length) playing.Remove(s);
            }
        }
    }
}
