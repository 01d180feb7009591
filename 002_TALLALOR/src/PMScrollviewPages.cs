/*
 * Shows one tick per page of a UIDraggablePanel's content and lights the tick of the current page.
 * Start captures the references and initialPosition, so it must run before FixedUpdate uses them.
 * FixedUpdate measures content length and page length along the chosen axis. When either changes,
 * it rebuilds the ticks and background and recomputes the active tick; it also recomputes whenever
 * the container has moved. Clicking a tick, which is named by its index, springs the panel to that
 * page within the content bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PMScrollviewPages : PMComponent
{
	public enum MoveDirection
	{
		Move_Horizontal,
		Move_Vertical
	}
	
	public UIDraggablePanel container;
	
	public MoveDirection direction;
	public int tickSize = 0;
    
    UIPanel pagePanel = null;
	
	GameObject tickSource = null;
    UISprite background = null;
    
    int totalSize;
    int pageSize;
    
	int backOriginalSize;
	
	Vector3 initialPosition;
	Vector3 currentPosition;
    
    List<GameObject> ticks = new List<GameObject>();
	
    // Use this for initialization
	void Start ()
	{
        pagePanel = container.GetComponent<UIPanel>();
        tickSource = transform.FindChild("tick").gameObject;
        background = transform.FindChild("background").GetComponent<UISprite>();
        
        // This is the background's length at start, in local scale; it grows by tickSize for each
        // tick beyond the first.
        backOriginalSize = (int)(direction == MoveDirection.Move_Horizontal ? background.transform.localScale.x : background.transform.localScale.y);

		initialPosition = container.transform.localPosition;
		// Example: a clip 400 wide centred at x 0 moves initialPosition.x 200 lower.
		initialPosition.x -= (container.panel.clipRange.z * 0.5f - container.panel.clipRange.x);
		initialPosition.y -= (container.panel.clipRange.w * 0.5f - container.panel.clipRange.y);
    }	
	
    // create tick sequence based on total scrollable size and size of a visible page
    void PopulateTicks(int tSize, int pSize)
    {
        totalSize = tSize;
        pageSize = pSize;
        
        float realTicks = (float)totalSize/(float)pageSize;
        // This is ceiling division: 1000 over 400 gives 2.5, so 3 ticks, while 800 over 400 gives
        // exactly 2.
        int newTickQty = realTicks > (int)realTicks ? (int)realTicks+1 : (int)realTicks; 
        
        // different count of ticks, we have to delete some or create new ones
        if (newTickQty > ticks.Count)
        {
            for (int i = ticks.Count; i < newTickQty; i++)
            {
                GameObject tick = PMComponent.InstantiatePrefab(tickSource, transform);
                // OnClick parses this index name back to find the page.
                tick.name = i.ToString();
                ticks.Add(tick);
            }
        }
        else
        {
            for (int i = newTickQty; i < ticks.Count; i++)
                PMComponent.SafeDestroy(ticks[i]);

            ticks.RemoveRange(newTickQty, ticks.Count - newTickQty);
        }
        
        // resize background
        Vector3 newSize = background.transform.localScale;
		// Example: an original length of 40 with three ticks and a tickSize of 20 gives 40 + 2 *
		// 20 = 80.
		float backgroundLength = backOriginalSize + (newTickQty - 1) * tickSize;

		if (direction == MoveDirection.Move_Horizontal)
		{
			newSize.x = backgroundLength;
		}
		else
		{
			newSize.y = backgroundLength;
		}

		background.transform.localScale = newSize;
		
        // reposition
        float tickPosition = -0.5f * (newTickQty - 1) * tickSize;
        
        // Ticks start at -0.5 * (count - 1) * tickSize, which centres the row: three ticks of 20
        // sit at -20, 0 and 20.
        for (int i = 0; i < ticks.Count; i++)
        {
            Vector3 pos = ticks[i].transform.localPosition;
            
			if (direction == MoveDirection.Move_Horizontal)
			{
				pos.x = tickPosition;
			}
			else
			{
				pos.y = tickPosition;
			}

            ticks[i].transform.localPosition = pos;
            
            tickPosition += tickSize;
        }
    }
    
    void UpdateActiveTick()
    {        
		currentPosition = container.transform.localPosition;

        float diff = (direction == MoveDirection.Move_Horizontal ? -currentPosition.x : -currentPosition.y) + (direction == MoveDirection.Move_Horizontal ? initialPosition.x + container.panel.clipSoftness.x : initialPosition.y + container.panel.clipSoftness.y);
        
        // With a pageSize of 400, diff 0 gives (0 + 300) / 400 = 0 and diff 100 gives 1, so a tick
        // lights once its page is 100 units in. The result is clamped to the tick range.
        int activeTick = Math.Min(ticks.Count-1, Math.Max(0, (int)(diff+pageSize-100) / pageSize));
       
        for (int i = 0; i < ticks.Count; i++)
        {
            // Each tick needs child objects named On and Off.
            ticks[i].transform.FindChild("On").gameObject.SetActive(activeTick == i);
            ticks[i].transform.FindChild("Off").gameObject.SetActive(activeTick != i);
        }
    }
    
    public void OnClick(GameObject source)
    {
        int clickedTick = int.Parse(source.name);
        
		// This inverts the diff in UpdateActiveTick: the page index times pageSize, less the
		// initial offset and softness, then negated because the content moves opposite to the
		// scroll.
		float targetPos = direction == MoveDirection.Move_Horizontal ? (clickedTick * pageSize) - initialPosition.x - container.panel.clipSoftness.x : (clickedTick * pageSize) - initialPosition.y - container.panel.clipSoftness.y;
        Vector3 target = container.transform.localPosition;
        
		if (direction == MoveDirection.Move_Horizontal)
		{
			target.x = -targetPos;
		}
		else
		{
			target.y = -targetPos;
		}

		if (direction == MoveDirection.Move_Horizontal)
		{
			// Clamps the target between the position that shows the content's far end at the clip
			// edge and the one that shows its near end.
			target.x = Mathf.Max(-container.bounds.max.x + container.panel.clipRange.z + initialPosition.x, Mathf.Min(-container.bounds.min.x + initialPosition.x, target.x));
		}
		else
		{
			target.y = Mathf.Max(-container.bounds.max.y + container.panel.clipRange.w + initialPosition.y, Mathf.Min(-container.bounds.min.y + initialPosition.y, target.y));
		}

        // An existing SpringPanel is reused; enabling it with the new target starts the move.
        SpringPanel sp = container.GetComponent<SpringPanel>();
        if (sp == null)
			sp = container.gameObject.AddComponent<SpringPanel>();
        
        sp.target = target;
        sp.enabled = true;
    }
    
    void FixedUpdate()
    {        
		int size = 2*(int)(direction == MoveDirection.Move_Horizontal ? container.bounds.extents.x : container.bounds.extents.y);
        int pSize = (int)(direction == MoveDirection.Move_Horizontal ? pagePanel.clipRange.z : pagePanel.clipRange.w);

        // totalSize and pageSize both start at 0, so the first step with a non-zero measurement
        // builds the ticks.
        if (totalSize != size || pageSize != pSize)
        {
            PopulateTicks(size, pSize);
            UpdateActiveTick();
        }
        
        // currentPosition is only refreshed by UpdateActiveTick, so this catches any movement
        // since the last refresh.
        if (currentPosition != container.transform.localPosition)
        {
            UpdateActiveTick(); 
        }
    }
}
