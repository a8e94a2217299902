/*
 * Measures loudness and dominant pitch from an AudioSource's current output. AnalyzeSound reads
 * 1024 raw samples for RMS and decibels, then a Blackman-Harris spectrum of the same size for the
 * strongest bin. A null source yields an empty AudioData whose HasValue is false.
 */
using System;
using UnityEngine;

namespace Sollaren
{
    public static class TRIOAudioMonitor
    {
        public static readonly int QSamples = 1024;
        public static readonly float RefValue = 0.01f;

        public static readonly float Threshold = 0.02f;
        public static readonly float dbRef = 28;
        public static readonly float maxBlend = 0.7f;
        public static readonly float maxBlendSmooth = maxBlend - 0.035f;


        [Serializable]
        public class AudioData
        {
            public float RmsValue = 0f;
            public float DbValue = 0f;
            public float DbValueNormalized = 0f;
            public float PitchValue = 0f;
            [HideInInspector] public bool HasValue = false;

            public float DBNormalize(float min, float max)
            {
                float value = TRIOUtils.Normalize(DbValue, -dbRef, dbRef, min, max);
                if (value > max) value = max;
                if (value < min) value = min;
                return value;
            }
        }

        public static AudioData AnalyzeSound(AudioSource source)
        {
            if (source == null) return new AudioData();

            // GetSpectrumData needs a power-of-two length between 64 and 8192, which QSamples
            // satisfies.
            float[] samples = new float[QSamples];
            float[] spectrum = new float[QSamples];
            float fSample = AudioSettings.outputSampleRate;
            AudioData data = new AudioData();

            source.GetOutputData(samples, 0);
            int i;
            float sum = 0;
            for (i = 0; i < QSamples; i++)
            {
                sum += (samples[i] * samples[i]);
            }
            data.RmsValue = (Mathf.Sqrt(sum / QSamples));
            // Decibels are measured relative to RefValue: an RMS of 0.1 gives 20 * log10(10) = 20
            // dB. Silence gives the log of zero, negative infinity, which the floor below turns
            // into -28.
            data.DbValue = 20 * Mathf.Log10(data.RmsValue / RefValue);
            if (data.DbValue < -dbRef) data.DbValue = -dbRef;

            source.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
            float maxV = 0;
            int maxN = 0;
            for (i = 0; i < QSamples; i++)
            {
                // A bin counts only if it beats both the running maximum and Threshold. If no bin
                // exceeds 0.02, maxN stays 0 and PitchValue comes out 0.
                if (!(spectrum[i] > maxV) || !(spectrum[i] > Threshold))
                    continue;

                maxV = spectrum[i];
                maxN = i;
            }
            float freqN = maxN;
            // Refines the peak position from its neighbours' ratios. Edge bins are skipped so the
            // index never leaves the array.
            if (maxN > 0 && maxN < QSamples - 1)
            {
                var dL = spectrum[maxN - 1] / spectrum[maxN];
                var dR = spectrum[maxN + 1] / spectrum[maxN];
                freqN += 0.5f * (dR * dR - dL * dL);
            }
            // Each bin spans half the sample rate divided by 1024. At 48000 Hz, bin 10 is 10 *
            // 24000 / 1024 ≈ 234.4 Hz.
            data.PitchValue = freqN * (fSample / 2f) / QSamples;
            data.HasValue = true;
            // Maps -28..28 dB onto -1..0.7, clamped like DBNormalize.
            data.DbValueNormalized = data.DBNormalize(-1f, maxBlend);
            return data;
        }
    }
}
