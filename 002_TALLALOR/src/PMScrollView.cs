/*
 * Fills and empties the item list of the first UIGrid among its children; without a grid, nothing
 * happens and AddItem returns null. AddItem places a copy of the normal or highlighted prefab
 * under the grid, names it by child count and keeps itemsCount equal to that count. ClearList
 * destroys and detaches every child and zeroes itemsCount.
 */
using System.Collections.Generic;
using UnityEngine;

public class PMScrollView : PMNonStretch
{
	public GameObject normalItem = null;
	public GameObject highlightedItem = null;
    protected int itemsCount;
    
    public virtual void ClearList()
    {
        UIGrid grid = GetComponentInChildren<UIGrid>();
        
        if (grid == null)
            return;
        
        List<GameObject> itens = new List<GameObject>();
        
        Transform t = grid.transform;
        foreach(Transform c in t)
            itens.Add(c.gameObject);
        
        foreach (GameObject go in itens)
            PMComponent.SafeDestroy(go);
        
        // Detaching empties the child list at once, so the next AddItem names its item Item1.
        grid.transform.DetachChildren();
	
        itemsCount = 0;
    }

	public virtual GameObject AddItem(bool highlighted = false, bool reposition = true)
	{
		UIGrid grid = GetComponentInChildren<UIGrid>();
        
        if (grid == null)
            return null;
        
        Transform t = grid.transform;
        
		// A highlighted request with no highlightedItem returns null; it does not fall back to
		// normalItem.
		if (highlighted)
		{
			if (highlightedItem != null)
			{
				GameObject itemGo = PMComponent.InstantiatePrefab(highlightedItem, t);
				
				itemGo.name = "Item" + t.childCount;
				
				if (reposition)
					grid.GetComponent<UIGrid>().Reposition();
                
                itemsCount = t.childCount;

				return itemGo;
			}
		}
		else if (normalItem != null)
		{
			GameObject itemGo = PMComponent.InstantiatePrefab(normalItem, t);
			
			itemGo.name = "Item" + t.childCount;
			
			if (reposition)
				grid.GetComponent<UIGrid>().Reposition();
			
            itemsCount = t.childCount;

			return itemGo;
		}

        return null;
	}
}
