using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities.Project;
using Scorpion.Entities;
using UnityEngine;

namespace Assets.Scripts.Export
{
    /// <summary>
    /// A project sound: its WAV file read into a clip.
    /// </summary>
    public class GameSound : ISoundContainer
    {
        /// <summary>The Amiga's (PAL) Paula clock, which a period divides into a sample rate.</summary>
        const int PaulaClock = 3546895;

        public string ID;
        public bool IsMusic;
        /// <summary>The first ADPCM lookup-table entry of the sound, set by the compiler.</summary>
        public int Channel;
        public AudioClip Clip;

        /// <summary>
        /// Reads an 8 or 16-bit PCM WAV file.
        /// </summary>
        public static GameSound Load(ProjectSound sound)
        {
            if (!File.Exists(sound.FullPath))
            {
                throw new SimpleException($"Sound '{sound.ID}' not found: {sound.File}");
            }
            byte[] wav = File.ReadAllBytes(sound.FullPath);
            int channels = 0, rate = 0, bits = 0;
            for (int chunk = 12; chunk + 8 <= wav.Length; chunk += 8 + BitConverter.ToInt32(wav, chunk + 4) + (BitConverter.ToInt32(wav, chunk + 4) & 1))
            {
                string name = System.Text.Encoding.ASCII.GetString(wav, chunk, 4);
                int length = Math.Min(BitConverter.ToInt32(wav, chunk + 4), wav.Length - chunk - 8);
                if (name == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, chunk + 10);
                    rate = BitConverter.ToInt32(wav, chunk + 12);
                    bits = BitConverter.ToInt16(wav, chunk + 22);
                }
                else if (name == "data" && channels > 0 && (bits == 8 || bits == 16))
                {
                    float[] samples = Enumerable.Range(0, length / (bits / 8))
                        .Select(i => bits == 8 ? (wav[chunk + 8 + i] - 128) / 128f : BitConverter.ToInt16(wav, chunk + 8 + i * 2) / 32768f).ToArray();
                    var clip = AudioClip.Create(sound.ID, samples.Length / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return new GameSound { ID = sound.ID, IsMusic = sound.IsMusic, Clip = clip };
                }
            }
            throw new SimpleException($"Sound '{sound.ID}' is not an 8 or 16-bit PCM WAV file");
        }

        /// <summary>
        /// Fills bytes with the clip as a 16-bit mono WAV file for the encoder, and returns the
        /// sound's entry of the project-sound bank: its channel and 1 for music, 0 for an effect
        /// (words).
        /// </summary>
        public IEnumerable<byte> ConvertToBytes(List<byte> bytes, Compilers compiler, MDSoundDrivers driver)
        {
            var data = new float[Clip.samples * Clip.channels];
            Clip.GetData(data, 0);
            var pcm = new List<byte>();
            for (int i = 0; i < Clip.samples; i++)
            {
                float mono = Enumerable.Range(0, Clip.channels).Average(c => data[i * Clip.channels + c]);
                pcm.AddRange(BitConverter.GetBytes((short)Math.Clamp(mono * 32768, short.MinValue, short.MaxValue)));
            }
            bytes.Clear();
            bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            bytes.AddRange(BitConverter.GetBytes(36 + pcm.Count));
            bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            bytes.AddRange(BitConverter.GetBytes(16));
            bytes.AddRange(BitConverter.GetBytes((short)1));
            bytes.AddRange(BitConverter.GetBytes((short)1));
            bytes.AddRange(BitConverter.GetBytes(Clip.frequency));
            bytes.AddRange(BitConverter.GetBytes(Clip.frequency * 2));
            bytes.AddRange(BitConverter.GetBytes((short)2));
            bytes.AddRange(BitConverter.GetBytes((short)16));
            bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("data"));
            bytes.AddRange(BitConverter.GetBytes(pcm.Count));
            bytes.AddRange(pcm);

            var entry = new List<byte>();
            Functions_ByteSerialization.AddWord(entry, Channel);
            Functions_ByteSerialization.AddWord(entry, IsMusic ? 1 : 0);
            return entry;
        }

        /// <summary>
        /// The clip at the rate an Amiga period gives, or at its own rate for period 0.
        /// </summary>
        public AudioClip ToClip(int period)
        {
            var data = new float[Clip.samples * Clip.channels];
            Clip.GetData(data, 0);
            var clip = AudioClip.Create(ID, Clip.samples, Clip.channels, period == 0 ? Clip.frequency : PaulaClock / period, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
