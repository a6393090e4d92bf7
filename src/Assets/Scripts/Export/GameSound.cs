using System;
using System.Collections.Generic;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;
using UnityEngine;

namespace Assets.Scripts.Export
{
    public class GameSound : ISoundContainer
    {
        public string ID;
        public bool IsMusic;
        public int Channel;
        public AudioClip Clip;

        public IEnumerable<byte> ConvertToBytes(List<byte> bytes, Compilers compiler, MDSoundDrivers driver) => throw new NotImplementedException("issue 6: sound");
        public AudioClip ToClip(int period) => throw new NotImplementedException("issue 6: sound");
    }
}
