/*
 * Drives a glow UITexture on this object, hidden at start; each frame it shows while a PMWinEffect
 * exists or free games remain and canGlow is set, and Glow flashes it for one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WWShowGlow : PMComponent
{
    public bool canGlow = true;

    private void Start()
    {
        GetComponent<UITexture>().enabled = false;
    }

    public IEnumerator Glow()
    {
        // An already visible texture is left untouched and the coroutine ends.
        if (GetComponent<UITexture>().enabled)
        {
            yield break;
        }
        GetComponent<UITexture>().enabled = true;
        yield return new WaitForSeconds(1f);
        GetComponent<UITexture>().enabled = false;
    }

    private void Update()
    {
        if (!GetComponent<UITexture>().enabled)
        {
            if ((PMComponent.InstanceExists<PMWinEffect>() || (PMSharedData.freeGames > 0)) && canGlow)
            {
                GetComponent<UITexture>().enabled = true;
            }
        }
        else if ((!PMComponent.InstanceExists<PMWinEffect>() && (PMSharedData.freeGames == 0)) || !canGlow)
        {
            // This test is the exact negation of the show condition, so the texture hides once
            // canGlow is cleared or neither cause remains.
            GetComponent<UITexture>().enabled = false;
        }
    }
}
