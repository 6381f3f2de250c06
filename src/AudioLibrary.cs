/*
 * Holds three named audio lists (sound effects, voice lines and music tracks) and answers queries
 * by name through case-insensitive dictionaries that are built on the first query. Each public
 * getter trims the requested name, calls EnsureLookupsBuilt and then reads the matching
 * dictionary. Before the first build, entries from the older combined list are copied into the
 * sound effect and voice lists if both of those are empty. OnEnable clears the built flag, so the
 * dictionaries are rebuilt on the next query after the asset is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "DalveBex/Audio Library", fileName = "AudioLibrary")]
public class AudioLibrary : ScriptableObject
{
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field name. MigrateLegacyEntriesIfNeeded
    /// reads this list and empties it after copying.
    /// </summary>
    [SerializeField, FormerlySerializedAs("entries"), HideInInspector]
    private List<LegacyEntry> legacyEntries = new List<LegacyEntry>();

    [SerializeField] private List<SfxEntry> sfx = new List<SfxEntry>();
    [SerializeField] private List<VoiceLineEntry> voiceLines = new List<VoiceLineEntry>();
    [SerializeField] private List<MusicTrackEntry> musicTracks = new List<MusicTrackEntry>();

    /// <summary>
    /// These return the serialized lists themselves, not copies, so callers see later changes to
    /// them.
    /// </summary>
    public IReadOnlyList<SfxEntry> Sfx => sfx;
    public IReadOnlyList<VoiceLineEntry> VoiceLines => voiceLines;
    public IReadOnlyList<MusicTrackEntry> MusicTracks => musicTracks;

    /// <summary>
    /// With OrdinalIgnoreCase, "Jump" and "jump" reach the same entry. Changes made to the lists
    /// after the build are not seen until lookupsBuilt is cleared again.
    /// </summary>
    private readonly Dictionary<string, SfxEntry> sfxLookup = new Dictionary<string, SfxEntry>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, VoiceLineEntry> voiceLookup = new Dictionary<string, VoiceLineEntry>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, MusicTrackEntry> musicLookup = new Dictionary<string, MusicTrackEntry>(StringComparer.OrdinalIgnoreCase);
    private bool lookupsBuilt;

    [Serializable]
    public class SfxEntry
    {
        public string name;
        public AudioClip clip;
        [Range(0f, 1f)]
        public float volume = 1f;
        public bool randomizePitch = true;
    }

    [Serializable]
    public class MusicTrackEntry
    {
        public string name;
        public AudioClip clip;
        [Range(0f, 1f)]
        public float volume = 1f;
    }

    [Serializable]
    public class VoiceLineEntry
    {
        public string name;
        public AudioClip clip;
        public string transcription;
    }

    [Serializable]
    public class LegacyEntry
    {
        public string name;
        public AudioClip clip;
        public bool isVoiceLine;
        public string transcription;
    }

    /// <summary>
    /// The out values are set to defaults (null and 1) first, so they are defined even when the
    /// method returns false. If the entry is found but its clip is null, volume still receives the
    /// entry's value, yet the method returns false.
    /// </summary>
    public bool TryGetMusicTrackClipAndVolume(string entryName, out AudioClip clip, out float volume)
    {
        clip = null;
        volume = 1f;
        if (string.IsNullOrWhiteSpace(entryName))
        {
            return false;
        }

        // Keys are trimmed in the same way at build time, so "  Theme " finds an entry named
        // "theme".
        entryName = entryName.Trim();
        EnsureLookupsBuilt();
        if (!musicLookup.TryGetValue(entryName, out MusicTrackEntry track) || track == null)
        {
            return false;
        }

        clip = track.clip;
        volume = track.volume;
        return clip != null;
    }

    public bool TryGetSfxClip(string entryName, out AudioClip clip)
    {
        clip = null;
        if (string.IsNullOrWhiteSpace(entryName))
        {
            return false;
        }

        entryName = entryName.Trim();
        EnsureLookupsBuilt();
        if (!sfxLookup.TryGetValue(entryName, out SfxEntry entry) || entry == null)
        {
            return false;
        }

        clip = entry.clip;
        return clip != null;
    }

    public bool TryGetSfxClipAndVolume(string entryName, out AudioClip clip, out float volume)
    {
        clip = null;
        volume = 1f;
        if (string.IsNullOrWhiteSpace(entryName))
        {
            return false;
        }

        entryName = entryName.Trim();
        EnsureLookupsBuilt();
        if (!sfxLookup.TryGetValue(entryName, out SfxEntry entry) || entry == null)
        {
            return false;
        }

        clip = entry.clip;
        volume = entry.volume;
        return clip != null;
    }

    /// <summary>
    /// The defaults given here match the field defaults of SfxEntry.
    /// </summary>
    public bool TryGetSfxSettings(string entryName, out AudioClip clip, out float volume, out bool randomizePitch)
    {
        clip = null;
        volume = 1f;
        randomizePitch = true;
        if (string.IsNullOrWhiteSpace(entryName))
        {
            return false;
        }

        entryName = entryName.Trim();
        EnsureLookupsBuilt();
        if (!sfxLookup.TryGetValue(entryName, out SfxEntry entry) || entry == null)
        {
            return false;
        }

        clip = entry.clip;
        volume = entry.volume;
        randomizePitch = entry.randomizePitch;
        return clip != null;
    }

    /// <summary>
    /// The build skips null entries, so a true result always carries a non-null entry. The caller
    /// receives the asset's own object, so changing its fields changes the library's data.
    /// </summary>
    public bool TryGetVoiceLine(string entryName, out VoiceLineEntry entry)
    {
        if (string.IsNullOrWhiteSpace(entryName))
        {
            entry = null;
            return false;
        }

        entryName = entryName.Trim();
        EnsureLookupsBuilt();
        return voiceLookup.TryGetValue(entryName, out entry);
    }

    public bool TryGetVoiceLineClip(string entryName, out AudioClip clip)
    {
        clip = null;
        if (!TryGetVoiceLine(entryName, out VoiceLineEntry entry) || entry == null)
        {
            return false;
        }

        clip = entry.clip;
        return clip != null;
    }

    public bool TryGetVoiceLineTranscription(string entryName, out string transcription)
    {
        transcription = null;
        if (!TryGetVoiceLine(entryName, out VoiceLineEntry entry) || entry == null)
        {
            return false;
        }

        transcription = entry.transcription;
        // When the result is false because the text is blank, transcription still holds that empty
        // or whitespace string.
        return !string.IsNullOrWhiteSpace(transcription);
    }

    /// <summary>
    /// Migration runs before the dictionaries are filled, so migrated legacy entries are included
    /// in the lookups.
    /// </summary>
    private void EnsureLookupsBuilt()
    {
        if (lookupsBuilt)
        {
            return;
        }

        MigrateLegacyEntriesIfNeeded();

        lookupsBuilt = true;
        sfxLookup.Clear();
        voiceLookup.Clear();
        musicLookup.Clear();

        for (int i = 0; i < sfx.Count; i++)
        {
            SfxEntry entry = sfx[i];
            if (entry == null || string.IsNullOrWhiteSpace(entry.name)) continue;
            string key = entry.name.Trim();
            if (string.IsNullOrWhiteSpace(key)) continue;
            // The first entry with a given key is kept. For example, "Hit" at index 0 and "hit "
            // at index 3 both become the key "Hit" under the ignore-case comparer, so index 3 is
            // skipped.
            if (!sfxLookup.ContainsKey(key))
            {
                sfxLookup.Add(key, entry);
            }
        }

        for (int i = 0; i < voiceLines.Count; i++)
        {
            VoiceLineEntry entry = voiceLines[i];
            if (entry == null || string.IsNullOrWhiteSpace(entry.name)) continue;
            string key = entry.name.Trim();
            if (string.IsNullOrWhiteSpace(key)) continue;
            if (!voiceLookup.ContainsKey(key))
            {
                voiceLookup.Add(key, entry);
            }
        }

        for (int i = 0; i < musicTracks.Count; i++)
        {
            MusicTrackEntry entry = musicTracks[i];
            if (entry == null || string.IsNullOrWhiteSpace(entry.name)) continue;
            string key = entry.name.Trim();
            if (string.IsNullOrWhiteSpace(key)) continue;
            if (!musicLookup.ContainsKey(key))
            {
                musicLookup.Add(key, entry);
            }
        }
    }

    /// <summary>
    /// The dictionaries are not serialized, so they must be rebuilt whenever the asset is enabled.
    /// </summary>
    private void OnEnable()
    {
        lookupsBuilt = false;
    }

    /// <summary>
    /// Migration runs only when the legacy list has entries and both the sound effect and voice
    /// lists are empty. Music tracks are not checked. If either new list already has entries, the
    /// legacy list is left as it is and is not cleared.
    /// </summary>
    private void MigrateLegacyEntriesIfNeeded()
    {
        if (legacyEntries == null || legacyEntries.Count == 0)
        {
            return;
        }

        bool hasNewEntries = (sfx.Count > 0) || (voiceLines.Count > 0);
        if (hasNewEntries)
        {
            return;
        }

        for (int i = 0; i < legacyEntries.Count; i++)
        {
            LegacyEntry legacy = legacyEntries[i];
            // Entries with blank names are not copied, and they are lost when the legacy list is
            // cleared below.
            if (legacy == null || string.IsNullOrWhiteSpace(legacy.name))
            {
                continue;
            }

            if (legacy.isVoiceLine)
            {
                voiceLines.Add(new VoiceLineEntry
                {
                    name = legacy.name,
                    clip = legacy.clip,
                    transcription = legacy.transcription
                });
            }
            else
            {
                // Migrated sound effects get full volume and pitch randomization, the same values
                // as the SfxEntry field defaults.
                sfx.Add(new SfxEntry
                {
                    name = legacy.name,
                    clip = legacy.clip,
                    volume = 1f,
                    randomizePitch = true
                });
            }
        }

        // After clearing, a later call returns at the empty-list check, so the same entries cannot
        // be copied twice.
        legacyEntries.Clear();
    }
}
