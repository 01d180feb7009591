/*
 * Lets one server spin request serve several reelsets. The reelset with index 0 posts the request
 * and stores the response, while reelsets with a higher index poll every frame until
 * `response_ready` is set. Each reelset then extracts its own entry from the shared response,
 * keyed by its index as a string. The flag and the stored response are shared across those calls,
 * so the index 0 reelset must start its request before the others can finish waiting. Resuming an
 * unfinished feature restores each reelset's reel IDs and stops from the same index-keyed maps,
 * then hands over to custom resume logic.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Network communication related to game using more than one reelset.
/// </summary>
public class MultiReelsetGameNetwork : FeatureGameNetwork
{
    public class SSMultiReelsetResponse
    {
        public Dictionary<string, PMNetworkGame.SSSpinResponse.SSSpinData> res;
    }

    /// <summary>
    /// Cleared by reelset 0 before its request and set after it, whether or not the request
    /// succeeded.
    /// </summary>
    protected bool response_ready = false;

    private SSMultiReelsetResponse featureSpinResponse;

    /// <summary>
    /// Yields one frame at a time until reelset 0 finishes its request.
    /// </summary>
    protected IEnumerator WaitForReelsetResponse()
    {
        Debug.LogError("Wait for response");

        yield return 0;

        while (!response_ready)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// `fillForm` adds request fields, `set`/`get` reach the stored response, and `process` picks
    /// one reelset's part; a negative index neither requests nor waits and gets no result.
    /// </summary>
    protected IEnumerator PostMultiSpinData<T>(UnityEngine.WWWForm form, Reelset r, Action<UnityEngine.WWWForm> fillForm, string spinType, Action<PMNetworkGame.SSSpinResponse> result,
        Func<T, Reelset, PMNetworkGame.SSSpinResponse> process, Action<T> set, Func<T> get)
        where T : new()
    {
        // Setup partial response from server as a common responses can be used by more
        // than one reelset.

        if (r.multiReelsetIndex == 0)
        {
            // Clearing the flag first makes the other reelsets wait for this new response rather
            // than use the last one.
            response_ready = false;
            // The previous spin's response is dropped, so a failed request leaves nothing to hand on.
            set(default(T));

            fillForm(form);

            yield return StartCoroutine(TalkToServer<T>(PMNetworkGame.GetGameURL(spinType), form, "Failed to send spin info. Null response from server",
                        (T value) => { set(value); }));

            response_ready = true;
        }
        else if (r.multiReelsetIndex > 0)
        {
            yield return StartCoroutine(WaitForReelsetResponse());
        }

        // A failed request leaves `get()` null, so no reelset gets a result.
        if (get() != null && r.multiReelsetIndex >= 0)
        {
            PMNetworkGame.SSSpinResponse response = process(get(), r);
            result(response);
        }
    }

    /// <summary>
    /// Looks up the entry under the index as a string, e.g. index 1 uses key "1"; a missing key
    /// makes the dictionary indexer throw.
    /// </summary>
    PMNetworkGame.SSSpinResponse Extract(SSMultiReelsetResponse sets, Reelset r)
    {
        return new PMNetworkGame.SSSpinResponse()
        {
            res = sets.res[r.multiReelsetIndex.ToString()]
        };
    }

    protected override IEnumerator PostFeatureSpinToServerSS(UnityEngine.WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
    {
        yield return StartCoroutine(PostMultiSpinData<SSMultiReelsetResponse>(form, r,
            (content) =>
            {
                // The feature id is the only field added for feature spins.
                content.AddField("feature_id", featureID);
            },
            "feature_spin", result, Extract, (value) => { featureSpinResponse = value; }, () => { return featureSpinResponse; }));
    }

    public override void ResumeUnfinishedFeatureSS()
    {
        // Does nothing unless an unfinished feature exists and the game is online.
        if (PMNetworkGame.unfinishedFeature == null || !online)
        {
            return;
        }

        PMSharedData.winMultiplier = 1;

        featureID = PMNetworkGame.unfinishedFeature["feature_id"] as string;

        if (PMNetworkGame.unfinishedFeature.ContainsKey("start_reels"))
        {
            List<Reelset> reelsets = PMSharedData.GetAllReelsets();

            Dictionary<string, object> reels = PMNetworkGame.unfinishedFeature["start_reels"] as Dictionary<string, object>;
            Dictionary<string, object> stops = PMNetworkGame.unfinishedFeature["start_stops"] as Dictionary<string, object>;

            foreach (Reelset reelset in reelsets)
            {
                // Guard against missing entries.
                string index = reelset.multiReelsetIndex.ToString();
                // Reelsets without an entry keep their current reels and stops; stops are read
                // with the same index key.
                if (!reels.ContainsKey(index))
                {
                    continue;
                }

                reelset.reelIDs = reels[index] as string;
                reelset.currentSpinStops = stops[index] as string;
            }
        }

        CustomResumeFeature();
    }
}
