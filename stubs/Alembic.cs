// Stand-in for the Alembic package's AlembicStreamPlayer (UnityEngine.Formats.Alembic.Importer) — plain:
// no geometry; a blank stream with a duration the host sets and a time the game scrubs. Written from
// the game's callers.
using System;

namespace UnityEngine.Formats.Alembic.Importer
{
    public class AlembicStreamPlayer : MonoBehaviour
    {
        [SerializeField] float duration;
        [SerializeField] float currentTime;

        /// <summary>Length of the (blank) stream in seconds; the host sets it.</summary>
        public float Duration
        {
            get => duration;
            set => duration = Math.Max(0f, value);
        }

        public float CurrentTime
        {
            get => currentTime;
            set => currentTime = value;
        }
    }
}
