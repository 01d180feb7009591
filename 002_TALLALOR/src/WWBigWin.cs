/*
 * Big-win popup whose Dismiss plays anim and freezes it after 0.55 seconds. It holds for two
 * seconds, resumes at speed 1 and calls Release 0.55 seconds later. AdjustPosition does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WWBigWin : PMBigWin
{
    public Animation anim;

    protected override IEnumerator Dismiss()
    {
        yield return StartCoroutine(Play());
    
        yield return new WaitForSeconds(2);
        
        anim.GetComponent<Animation>()["BigWinAnim"].speed = 1;
                 
        yield return new WaitForSeconds(0.55f);
        Release();
    }

    IEnumerator Play()
    {
        anim.Play();

        yield return new WaitForSeconds(0.55f);
        
        anim.GetComponent<Animation>()["BigWinAnim"].speed = 0;
    }

    public override void AdjustPosition(Reelset r, Vector3 pos)
    {
    }
}
