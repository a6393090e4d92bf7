using UnityEngine;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    /// <summary>
    /// A project sound that the sound test can play.
    /// </summary>
    public interface ISoundContainer
    {
        /// <summary>
        /// The sound as it plays at an Amiga period, or at its own rate for period 0.
        /// </summary>
        AudioClip ToClip(int period);
    }
}
