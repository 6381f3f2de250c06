/*
 * Waits timeUntilVoiceLine seconds after start, then plays either the single line tagVoiceLine or,
 * when chainVoiceLines is set, each non-blank name in chainedVoiceLines in list order. The chain
 * advances through AudioManager's OnVoiceLineFinished event: when the line it last started reports
 * finished, the index moves on and the next line plays. The isChaining flag guards both the
 * handler and the subscription, so ending the chain, disabling or destroying the object
 * unsubscribes once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeginSoundAfterTime : MonoBehaviour
{
    public float timeUntilVoiceLine;
    public string tagVoiceLine;
    [SerializeField] private List<string> chainedVoiceLines = new List<string>();
    [SerializeField] private bool chainVoiceLines = false;

    /// <summary>
    /// True only while HandleVoiceLineFinished is subscribed; StopVoiceLineChain checks it so it
    /// unsubscribes exactly once.
    /// </summary>
    private bool isChaining;
    private int chainIndex;
    private string currentChainedVoiceLine;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(timeUntilVoiceLine);
        if (!chainVoiceLines)
        {
            StartVoiceLine();
            yield break;
        }

        StartVoiceLineChain();
    }

    private void OnDisable()
    {
        StopVoiceLineChain();
    }

    private void OnDestroy()
    {
        StopVoiceLineChain();
    }

    private void StartVoiceLine()
    {
        AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1f);
    }

    private void StartVoiceLineChain()
    {
        if (AudioManager.Instance == null)
        {
            return;
        }

        if (chainedVoiceLines == null || chainedVoiceLines.Count == 0)
        {
            return;
        }

        // Clears any earlier subscription first, so the handler is never attached twice.
        StopVoiceLineChain();
        isChaining = true;
        chainIndex = 0;

        AudioManager.Instance.OnVoiceLineFinished += HandleVoiceLineFinished;

        PlayNextChainedVoiceLine();
    }

    private void StopVoiceLineChain()
    {
        if (!isChaining)
        {
            return;
        }

        isChaining = false;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.OnVoiceLineFinished -= HandleVoiceLineFinished;
        }
    }

    private void HandleVoiceLineFinished(string voiceLineName)
    {
        if (!isChaining)
        {
            return;
        }

        // Finish events for other lines are ignored, so an unrelated voice line ending does not
        // move the chain forward.
        if (!string.Equals(voiceLineName, currentChainedVoiceLine, System.StringComparison.Ordinal))
        {
            return;
        }

        chainIndex++;
        PlayNextChainedVoiceLine();
    }

    private void PlayNextChainedVoiceLine()
    {
        if (!isChaining)
        {
            return;
        }

        // Skips null or whitespace entries. For example, with ["a", " ", "b"], after "a" finishes
        // the index goes to 1 and then to 2, and "b" plays.
        while (chainIndex < chainedVoiceLines.Count && string.IsNullOrWhiteSpace(chainedVoiceLines[chainIndex]))
        {
            chainIndex++;
        }

        // Past the end of the list the chain stops and the handler is removed.
        if (chainIndex >= chainedVoiceLines.Count)
        {
            StopVoiceLineChain();
            return;
        }

        // The name is stored trimmed, so the finish event must report the trimmed name for the
        // chain to advance.
        currentChainedVoiceLine = chainedVoiceLines[chainIndex].Trim();
        AudioManager.Instance.PlayVoiceLine(currentChainedVoiceLine, 1f);
    }
}
